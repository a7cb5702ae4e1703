/*
 * Implements a workflow activity that launches a browser or attaches to one of its open tabs, and
 * stores the result in Browser. How incognito is handled depends on the WebModernization feature
 * flag. With the flag off, a switch together with a fixed start page is added to LaunchArgs. With
 * the flag on, LaunchArgs is left without it and the builder's UseIncognito is used instead.
 * Options 1 and 2 attach by tab header or tab URL, through either the generic core-browser helper
 * or YandexBrowser. GetRemoteRuntimer maps RuntimerKind to a Citrix runtimer or none.
 */
using BR.Core.Attributes;
using BR.Core.Remote;
using BR.Enums;
using Web.Core;
using Web.Core.Browsers.Chromium;
using Activities.Web.Properties;
using Activities.Web.Core.CoreBrowsers;
using System;
using Evvivio.Common.FeatureFlags;

namespace Activities.Web
{
    [LocalizableScreenName(nameof(ChromiumResources.LaunchYandex_ScreenName), typeof(ChromiumResources))]
    [LocalizableDescription(nameof(ChromiumResources.LaunchYandex_Description), typeof(ChromiumResources))]
    [LocalizableOptionsDescriptions(typeof(ChromiumResources), nameof(ChromiumResources.LaunchYandex_Option0_Description), nameof(ChromiumResources.LaunchYandex_Option1_Description), nameof(ChromiumResources.LaunchBrowser_Option2))]
    [LocalizablePath(nameof(Resources.WebBrowserActivity_Path), typeof(Resources))]
    [Image(typeof(LaunchYandex), "Activities.Web.Icons.yandex.svg")]
    [PlatformCompatibility(PlatformCompatibilityTypes.Pocket, PlatformCompatibilityTypes.Serverless)]
    [PathIndex(PathHierarchy.Browsers, BrowserCategory.Misc, 50)]
    public class LaunchYandex : ALaunchBrowserActivity, IRemoteActivity, ICitrixWebActivity
    {
        /// <summary>
        /// Read only by GetRemoteRuntimer, which returns null for None, builds a runtimer for
        /// Citrix and throws for any other value.
        /// </summary>
        [LocalizableScreenName(nameof(global::Web.Core.Properties.Resources.RuntimerKind_ScreenName), typeof(global::Web.Core.Properties.Resources))]
        [LocalizableDescription(nameof(global::Web.Core.Properties.Resources.RuntimerKind_Description), typeof(global::Web.Core.Properties.Resources))]
        public RuntimerKind RuntimerKind { get; set; }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a null option or any ID outside 0 to 2; the
        /// launch and attach calls block until they finish.
        /// </summary>
        public override void Execute(int? optionID)
        {
            if (optionID == null)
            {
                throw new ArgumentOutOfRangeException(nameof(optionID));
            }

            switch (optionID)
            {
                case 0:
                    if (IncognitoMode)
                    {
                        if (LaunchArgs == null)
                        {
                            // Null LaunchArgs becomes an empty string on the builder path, so
                            // incognito is not placed in the arguments there and comes only from
                            // UseIncognito.
                            if (RpaFeatureManager.Default.IsEnabled(Features.WebModernization))
                            {
                                LaunchArgs = string.Empty;
                            }
                            else
                            {
                                // On the older path the null case starts with the incognito switch
                                // and its start page, so the check below finds them and appends
                                // nothing.
                                LaunchArgs = "--incognito https://yandex.com/";
                            }
                        }

                        // The check looks for the whole switch-plus-page text, so arguments that
                        // hold only a bare incognito switch still get the pair appended; for
                        // example "--start-maximized" gets the pair added after a space.
                        if (RpaFeatureManager.Default.IsEnabled(Features.WebModernization) is false
                            && LaunchArgs.Contains("--incognito https://yandex.com/") == false)
                        {
                            LaunchArgs += " --incognito https://yandex.com/";
                        }
                    }

                    // The flag is read again here and earlier in the incognito step; both reads
                    // must agree for the arguments and the launch path to match.
                    if (RpaFeatureManager.Default.IsEnabled(Features.WebModernization))
                    {
                        var webBrowserBuilder = CoreBrowserBuilder
                            .Instance.UseYandex()
                            .SetLaunchArguments(LaunchArgs)
                            .SetCancellationToken(CancellationToken);
                        
                        if (IncognitoMode)
                        {
                            webBrowserBuilder.UseIncognito();
                        }

                        // A timeout is set only when a URL is loaded, converted from seconds to
                        // milliseconds, so 15 becomes 15000.
                        if (string.IsNullOrWhiteSpace(URL))
                        {
                            Browser = webBrowserBuilder.BuildAsync().GetTaskResultSync();
                        }
                        else
                        {
                            Browser = webBrowserBuilder.SetUrl(URL).SetTimeout(Timeout * 1000).BuildAsync().GetTaskResultSync();
                        }
                    }
                    else
                    {

                        // The older path picks the YandexBrowser constructor by whether URL is
                        // blank; only the URL overload takes the timeout.
                        Browser
                            = string.IsNullOrWhiteSpace(URL)
                            ? new YandexBrowser(LaunchArgs, CancellationToken)
                            : new YandexBrowser(LaunchArgs, URL, Timeout * 1000, CancellationToken)
                            ;
                    }
                    break;

                case 1:
                    if (RpaFeatureManager.Default.IsEnabled(Features.WebModernization))
                    {
                        // The static helper on ChromeCoreBrowser is generic, with
                        // YandexCoreBrowser as the type argument that sets which browser type is
                        // returned; Timeout becomes a TimeSpan in seconds.
                        Browser = ChromeCoreBrowser.AttachByTabHeaderAsync<YandexCoreBrowser>(TabHeader, TimeSpan.FromSeconds((double)Timeout), CancellationToken).Result;
                    }
                    else
                    {
                        Browser = YandexBrowser.AttachByTabHeaderAsync(TabHeader, TimeSpan.FromSeconds((double)Timeout), CancellationToken).Result;
                    }

                    break;
                case 2:
                    if (RpaFeatureManager.Default.IsEnabled(Features.WebModernization))
                    {
                        Browser = ChromeCoreBrowser.AttachByTabUrlAsync<YandexCoreBrowser>(TabUrl, ExactMatch, TimeSpan.FromSeconds((double)Timeout), CancellationToken).Result;
                    }
                    else
                    {
                        Browser = YandexBrowser.AttachByTabUrlAsync(TabUrl, ExactMatch, TimeSpan.FromSeconds((double)Timeout), CancellationToken).Result;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(optionID));
            }
        }

        /// <summary>
        /// Returns an empty string for a null or unknown option instead of throwing, unlike
        /// Execute.
        /// </summary>
        public override string GetRepresentation(int? optionID)
        {
            if (optionID == null)
            {
                return "";
            }
            switch (optionID)
            {
                case 0:
                    return ChromiumResources.LaunchYandex_Representation_Option0;
                case 1:
                    return ChromiumResources.LaunchYandex_Representation_Option1;
                case 2:
                    return ChromiumResources.LaunchYandex_Representation_Option2;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Any RuntimerKind other than None or Citrix throws InvalidOperationException, and the
        /// message names the value.
        /// </summary>
        public IRemoteRuntimer GetRemoteRuntimer(int? selectedOption)
        {
            return this.RuntimerKind switch
            {
                RuntimerKind.None => null,
                RuntimerKind.Citrix => this.GetCitrixRuntimer(),
                _ => throw new InvalidOperationException($"The runtimer kind '{RuntimerKind}' is invalid.")
            };
        }
    }
}
