/*
 * Lists the browser extensions, Selenium drivers and remote-access clients the installer can
 * target. Each member's Display attribute names a localized label in the Messages resource, so the
 * label is looked up by resource key rather than fixed in code. Members have implicit values in
 * declaration order, so inserting or reordering members changes the numeric value of every member
 * after that point.
 */
using System.ComponentModel.DataAnnotations;
using PluginInstaller.Resources;

namespace PluginInstaller.InstallableExtension;
public enum ExtensionTypes
{
    [Display(Name = nameof(Messages.ExtensionTypes_Chrome), ResourceType = typeof(Messages))]Chrome,
    /// <summary>
    /// Uses the same resource key as Chrome, so both members show an identical label.
    /// </summary>
    [Display(Name = nameof(Messages.ExtensionTypes_Chrome), ResourceType = typeof(Messages))]ChromeCrx,
    [Display(Name = nameof(Messages.ExtensionTypes_Firefox), ResourceType = typeof(Messages))]Firefox,
    [Display(Name = nameof(Messages.ExtensionTypes_Yandex), ResourceType = typeof(Messages))]Yandex,
    [Display(Name = nameof(Messages.ExtensionTypes_Java), ResourceType = typeof(Messages))]Java,

    /// <summary>
    /// Selenium driver targets, one per browser.
    /// </summary>
    [Display(Name = nameof(Messages.ExtensionTypes_SeleniumChrome), ResourceType = typeof(Messages))]SeleniumChrome,
    [Display(Name = nameof(Messages.ExtensionTypes_SeleniumFirefox), ResourceType = typeof(Messages))]SeleniumFirefox,
    [Display(Name = nameof(Messages.ExtensionTypes_SeleniumYandex), ResourceType = typeof(Messages))]SeleniumYandex,
    [Display(Name = nameof(Messages.ExtensionTypes_SeleniumEdgeChromium), ResourceType = typeof(Messages))]SeleniumEdgeChromium,
    [Display(Name = nameof(Messages.ExtensionTypes_SeleniumEdge), ResourceType = typeof(Messages))]SeleniumEdge,
    [Display(Name = nameof(Messages.ExtensionTypes_SeleniumInternetExplorer), ResourceType = typeof(Messages))]SeleniumInternetExplorer,
    [Display(Name = nameof(Messages.ExtensionTypes_SeleniumOpera), ResourceType = typeof(Messages))]SeleniumOpera,

    /// <summary>
    /// Remote-access targets.
    /// </summary>
    [Display(Name = nameof(Messages.ExtensionTypes_RemoteDesktop), ResourceType = typeof(Messages))]RemoteDesktop,
    [Display(Name = nameof(Messages.ExtensionTypes_CitrixWorkspace), ResourceType = typeof(Messages))]CitrixWorkspace,
    [Display(Name = nameof(Messages.ExtensionTypes_CitrixRemoteExecutor), ResourceType = typeof(Messages))]CitrixRemoteExecutor,

    /// <summary>
    /// Declared after the Citrix group, so its value follows CitrixRemoteExecutor rather than the
    /// other browsers.
    /// </summary>
    [Display(Name = nameof(Messages.ExtensionTypes_Edge), ResourceType = typeof(Messages))]Edge,
    [Display(Name = nameof(Messages.ExtensionTypes_CitrixClient), ResourceType = typeof(Messages))]CitrixClient,
    [Display(Name = nameof(Messages.ExtensionTypes_CitrixClient64), ResourceType = typeof(Messages))]CitrixClient64,
    [Display(Name = nameof(Messages.ExtensionTypes_WindowsRdpClient), ResourceType = typeof(Messages))]WindowsRdpClient,
}
