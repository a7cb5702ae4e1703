/*
 * Thin helpers over MsBox.Avalonia that build a standard message box and show it over an owner
 * window, centering on the owner when one is given and on the screen otherwise. The error helper
 * routes through the modal variant with an OK button and error icon.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

namespace PluginInstaller;

internal static class MessageBoxes
{
    /// <summary>
    /// Shown as a popup attached to the owner rather than as a separate dialog window.
    /// </summary>
    internal static Task<ButtonResult> ShowPopupAsync(Window owner, string message,  string caption, ButtonEnum buttons, Icon icon = Icon.None)
    {
        var box = MessageBoxManager
            .GetMessageBoxStandard(caption, message, buttons, icon, owner != null
                ? WindowStartupLocation.CenterOwner
                : WindowStartupLocation.CenterScreen);

        return box.ShowAsPopupAsync(owner);
    }

    internal static Task<ButtonResult> ShowAsync(
        Window owner,
        string message,
        string caption,
        ButtonEnum buttons = ButtonEnum.Ok,
        Icon icon = Icon.None)
    {
        var box = MessageBoxManager
            .GetMessageBoxStandard(caption, message, buttons, icon, owner != null
                ? WindowStartupLocation.CenterOwner
                : WindowStartupLocation.CenterScreen);

        // The task completes with the button the user picked once the dialog window closes.
        return box.ShowWindowDialogAsync(owner);
    }

    internal static Task<ButtonResult> ShowErrorAsync(Window owner, string message, string caption)
    {
        return ShowAsync(owner, message, caption, ButtonEnum.Ok, Icon.Error);
    }
}
