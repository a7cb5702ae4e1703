/*
 * Implements a workflow activity that launches a browser or attaches to an open tab, and stores
 * the result in Browser. Option 0 adds the browser's single-dash private-window switch to
 * LaunchArgs when IncognitoMode is set, then starts the browser. Option 1 attaches by tab header
 * and option 2 by tab URL. In each branch the WebModernization feature flag chooses between the
 * builder with UseFirefox and the older FirefoxBrowser class. Unlike the other launch activities
 * shown, it has no profile path and no remote runtimer support.
 */
using BR.Core.Attributes;
using Activities.Web.Properties;
using Activities.Web.Core.CoreBrowsers;
using BR.Base.Attributes;
using BR.Enums;
using System;
using Evvivio.Common.FeatureFlags;

namespace Activities.Web
{
    [LocalizableScreenName(nameof(ChromiumResources.LaunchFirefox_ScreenName), typeof(ChromiumResources))]
    [LocalizableDescription(nameof(ChromiumResources.LaunchFirefox_Description), typeof(ChromiumResources))]
    [LocalizableOptionsDescriptions(typeof(ChromiumResources), nameof(ChromiumResources.LaunchChrome_Option0_Description), nameof(ChromiumResources.LaunchChrome_Option1_Description), nameof(ChromiumResources.LaunchBrowser_Option2))]
    [LocalizablePath(nameof(Resources.WebBrowserActivity_Path), typeof(Resources))]
    [Image(typeof(LaunchFirefox), "Activities.Web.Icons.firefox.svg")]
    [PlatformCompatibility(PlatformCompatibilityTypes.Pocket, PlatformCompatibilityTypes.Serverless)]
    [PathIndex(PathHierarchy.Browsers, BrowserCategory.Misc, 20)]
    public class LaunchFirefox : ALaunchBrowserActivity
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException for a null option or any ID outside 0 to 2; otherwise
        /// it blocks until the chosen launch or attach task finishes.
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
                        // When LaunchArgs is null it is set to the switch alone, so the following
                        // Contains check finds the switch and adds nothing.
                        if (LaunchArgs == null)
                        {
                            LaunchArgs = "-private-window";
                        }

                        // Because LaunchArgs is written back, rerunning the activity does not add
                        // the switch again; for example "-new-instance" becomes "-new-instance
                        // -private-window".
                        if (LaunchArgs.Contains("-private-window") == false)
                        {
                            LaunchArgs += " -private-window";
                        }
                    }

                    // Incognito is given both through LaunchArgs and through UseIncognito on the
                    // builder path.
                    if (RpaFeatureManager.Default.IsEnabled(Features.WebModernization))
                    {
                        var webBrowserBuilder = CoreBrowserBuilder
                            .Instance.UseFirefox()
                            .SetLaunchArguments(LaunchArgs)
                            .SetCancellationToken(CancellationToken);

                        if (IncognitoMode)
                        {
                            webBrowserBuilder.UseIncognito();
                        }

                        // A timeout is applied only when a URL is loaded; Timeout is in seconds
                        // and is multiplied by 1000, so 20 becomes 20000.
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

                        // The older path picks the FirefoxBrowser constructor by whether a URL is
                        // given; only the URL overload takes the timeout.
                        Browser
                  = string.IsNullOrWhiteSpace(URL)
                ? new global::Web.Core.Browsers.Chromium.FirefoxBrowser(LaunchArgs, CancellationToken)
                : new global::Web.Core.Browsers.Chromium.FirefoxBrowser(LaunchArgs, URL, Timeout * 1000, CancellationToken)
                ;
                    }
                    break;
                case 1:
                    if (RpaFeatureManager.Default.IsEnabled(Features.WebModernization))
                    {
                        // The attach helper is the static generic on ChromeCoreBrowser, with
                        // FirefoxCoreBrowser as the type argument that picks the browser type;
                        // .Result blocks until the attach finishes or fails.
                        Browser = ChromeCoreBrowser.AttachByTabHeaderAsync<FirefoxCoreBrowser>(TabHeader, TimeSpan.FromSeconds((double)Timeout), CancellationToken).Result;
                    }
                    else
                    {
                        Browser = global::Web.Core.Browsers.Chromium.FirefoxBrowser.AttachByTabHeaderAsync(TabHeader, TimeSpan.FromSeconds((double)Timeout), CancellationToken).Result;
                    }

                    break;
                case 2:
                    if (RpaFeatureManager.Default.IsEnabled(Features.WebModernization))
                    {
                        // Same generic helper as the header case, matching TabUrl with the given
                        // ExactMatch flag within Timeout seconds.
                        Browser = ChromeCoreBrowser.AttachByTabUrlAsync<FirefoxCoreBrowser>(TabUrl, ExactMatch, TimeSpan.FromSeconds((double)Timeout), CancellationToken).Result;
                    }
                    else
                    {
                        Browser = global::Web.Core.Browsers.Chromium.FirefoxBrowser.AttachByTabUrlAsync(TabUrl, ExactMatch, TimeSpan.FromSeconds((double)Timeout), CancellationToken).Result;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(optionID));
            }
        }

        /// <summary>
        /// A null or unknown option returns an empty string, so unlike Execute it never throws.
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
                    return ChromiumResources.LaunchFirefox_Representation_Option0;
                case 1:
                    return ChromiumResources.LaunchFirefox_Representation_Option1;
                case 2:
                    return ChromiumResources.LaunchFirefox_Representation_Option2;
                default:
                    return "";
            }
        }

    }
}
