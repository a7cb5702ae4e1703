/*
 * Implements a workflow activity that either starts a new browser or attaches to a tab that is
 * already open, and stores the result in the Browser property. Execute switches on the option ID.
 * Option 0 builds the launch arguments from IncognitoMode and ProfilePath, then starts the
 * browser. Option 1 attaches by tab header and option 2 by tab URL. In each branch the
 * WebModernization feature flag chooses between the builder-based core browser types and the older
 * ChromeBrowser class. GetRepresentation maps the same three IDs to display strings, and
 * GetRemoteRuntimer turns RuntimerKind into a Citrix runtimer or none.
 */
using BR.Core.Attributes;
using BR.Core.Remote;
using System;
using Activities.Web.Properties;
using Activities.Web.Core.CoreBrowsers;
using BR.Base.Attributes;
using BR.Enums;
using Evvivio.Common.FeatureFlags;
using Web.Core;

namespace Activities.Web
{
    /// <summary>
    /// The options-descriptions attribute lists three entries, one for each option ID from 0 to 2
    /// that Execute and GetRepresentation handle.
    /// </summary>
    [LocalizableScreenName(nameof(ChromiumResources.LaunchChrome_ScreenName), typeof(ChromiumResources))]
    [LocalizableDescription(nameof(ChromiumResources.LaunchChrome_Description), typeof(ChromiumResources))]
    [LocalizableOptionsDescriptions(typeof(ChromiumResources), nameof(ChromiumResources.LaunchChrome_Option0_Description), nameof(ChromiumResources.LaunchChrome_Option1_Description), nameof(ChromiumResources.LaunchBrowser_Option2))]
    [LocalizablePath(nameof(Resources.WebBrowserActivity_Path), typeof(Resources))]
    [Image(typeof(LaunchChrome), "Activities.Web.Icons.chrome.svg")]
    [PlatformCompatibility(PlatformCompatibilityTypes.Pocket, PlatformCompatibilityTypes.Serverless)]
    [PathIndex(PathHierarchy.Browsers, BrowserCategory.Misc, 10)]
    public class LaunchChrome : ALaunchBrowserActivity, IRemoteActivity, ICitrixWebActivity
    {
        /// <summary>
        /// Tied to option 0 by the Options attribute, and only the option 0 branch of Execute reads
        /// it, turning it into a profile-directory switch.
        /// </summary>
        [LocalizableScreenName(nameof(ChromiumResources.LaunchChrome_ProfilePath_ScreenName), typeof(ChromiumResources))]
        [LocalizableDescription(nameof(ChromiumResources.LaunchChrome_ProfilePath_Description), typeof(ChromiumResources))]
        [Options(0)]
        public string ProfilePath { get; set; }

        /// <summary>
        /// Read only by GetRemoteRuntimer: None means no remote runtimer, Citrix builds one, and
        /// any other value makes that method throw.
        /// </summary>
        [LocalizableScreenName(nameof(global::Web.Core.Properties.Resources.RuntimerKind_ScreenName), typeof(global::Web.Core.Properties.Resources))]
        [LocalizableDescription(nameof(global::Web.Core.Properties.Resources.RuntimerKind_Description), typeof(global::Web.Core.Properties.Resources))]
        public RuntimerKind RuntimerKind { get; set; }

        /// <summary>
        /// Fills Browser synchronously by blocking on the async build or attach task, so connection
        /// failures surface as exceptions from this call.
        /// </summary>
        public override void Execute(int? optionID)
        {
            // A missing option is rejected with the same exception type as an unknown ID in the
            // default branch.
            if (optionID == null)
            {
                throw new ArgumentOutOfRangeException(nameof(optionID));
            }

            switch(optionID)
            {
                case 0:
                    if (IncognitoMode)
                    {
                        // LaunchArgs is written back to the property, so the Contains check keeps
                        // a repeated run from adding a second switch; for example
                        // "--start-maximized" becomes "--start-maximized --incognito".
                        if (LaunchArgs == null)
                        {
                            LaunchArgs = "--incognito";
                        }
                        else if (LaunchArgs.Contains("--incognito") == false)
                        {
                            LaunchArgs += " --incognito";
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(ProfilePath))
                    {
                        // The path is wrapped in quotes so that names with spaces survive as one
                        // argument; for example Profile 1 gives --profile-directory="Profile 1".
                        var toAdd = $"--profile-directory=\"{ProfilePath}\"";
                        if (LaunchArgs == null)
                        {
                            LaunchArgs = toAdd;
                        }
                        else if (LaunchArgs.Contains("--profile-directory") == false)
                        {
                            LaunchArgs += $" {toAdd}";
                        }
                    }

                    if (RpaFeatureManager.Default.IsEnabled(Features.WebModernization))
                    {
                        // Incognito reaches the browser twice on this path, once as the switch
                        // already in LaunchArgs and once through UseIncognito below.
                        var webBrowserBuilder = CoreBrowserBuilder
                            .Instance.UseChrome()
                            .SetLaunchArguments(LaunchArgs)
                            .SetCancellationToken(CancellationToken);

                        if (IncognitoMode)
                        {
                            webBrowserBuilder.UseIncognito();
                        }

                        // A timeout is only set when a URL is loaded; Timeout is in seconds and is
                        // multiplied by 1000, so 30 becomes 30000.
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

                        // The older path picks the constructor by the same URL test; only the URL
                        // overload takes the timeout in milliseconds.
                        Browser
                            = string.IsNullOrWhiteSpace(URL)
                            ? new global::Web.Core.Browsers.Chromium.ChromeBrowser(LaunchArgs, CancellationToken)
                            : new global::Web.Core.Browsers.Chromium.ChromeBrowser(LaunchArgs, URL, Timeout * 1000, CancellationToken)
                            ;
                    }
                    break;

                case 1:
                    if (RpaFeatureManager.Default.IsEnabled(Features.WebModernization))
                    {
                        // For attaching, Timeout is passed as a TimeSpan in seconds, so 30 gives
                        // 00:00:30, rather than as milliseconds.
                        Browser = ChromeCoreBrowser.AttachByTabHeaderAsync<ChromeCoreBrowser>(TabHeader, TimeSpan.FromSeconds((double)Timeout), CancellationToken).GetTaskResultSync();
                    }
                    else
                    {
                        Browser = global::Web.Core.Browsers.Chromium.ChromeBrowser.AttachByTabHeaderAsync(TabHeader, TimeSpan.FromSeconds((double)Timeout), CancellationToken).Result;
                    }

                    break;
                case 2:
                    if (RpaFeatureManager.Default.IsEnabled(Features.WebModernization))
                    {
                        // TabUrl and ExactMatch are passed through unchanged; the matching itself
                        // happens inside the attach method.
                        Browser = ChromeCoreBrowser.AttachByTabUrlAsync<ChromeCoreBrowser>(TabUrl, ExactMatch, TimeSpan.FromSeconds((double)Timeout), CancellationToken).GetTaskResultSync();
                    }
                    else
                    {
                        Browser = global::Web.Core.Browsers.Chromium.ChromeBrowser.AttachByTabUrlAsync(TabUrl, ExactMatch, TimeSpan.FromSeconds((double)Timeout), CancellationToken).Result;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(optionID));
            }
        }

        /// <summary>
        /// Unlike Execute, a null or unknown option returns an empty string instead of throwing.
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
                    return ChromiumResources.LaunchChrome_Representation_Option0;
                case 1:
                    return ChromiumResources.LaunchChrome_Representation_Option1;
                case 2:
                    return ChromiumResources.LaunchChrome_Representation_Option2;
                default:
                    return "";
            }
        }

        /// <summary>
        /// The switch expression throws for any RuntimerKind other than None or Citrix, so an added
        /// enum value needs its own arm here.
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
