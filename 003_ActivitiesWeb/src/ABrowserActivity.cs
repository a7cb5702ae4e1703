using BR.Core;
using BR.Core.Attributes;
using Activities.Web.Properties;

namespace Activities.Web
{
    /// <summary>
    /// Base of the steps that work in a browser tab: the tab is held in <see cref="Browser"/>,
    /// which a launch step puts into a variable and the later steps take from it.
    /// </summary>
    public abstract class ABrowserActivity : Activity
    {
        [LocalizableScreenName(nameof(Resources.Browser_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.Browser_Description), typeof(Resources))]
        [IsRequired(true)]
        public virtual global::Web.Core.WebBrowser Browser { get; set; } = null!;
    }

    /// <summary>
    /// Base of the steps that launch a browser or attach to one of its tabs. Option 0 launches,
    /// option 1 attaches by the tab's title and option 2 by its address.
    /// </summary>
    public abstract class ALaunchBrowserActivity : ABrowserActivity
    {
        [LocalizableScreenName(nameof(Resources.Browser_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.LaunchBrowser_Browser_Description), typeof(Resources))]
        [IsOut(true, false)]
        public override global::Web.Core.WebBrowser Browser { get; set; } = null!;

        [LocalizableScreenName(nameof(Resources.LaunchBrowser_URL_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.LaunchBrowser_URL_Description), typeof(Resources))]
        [Options(0)]
        public string? URL { get; set; }

        [LocalizableScreenName(nameof(Resources.LaunchBrowser_LaunchArgs_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.LaunchBrowser_LaunchArgs_Description), typeof(Resources))]
        [Options(0)]
        public string? LaunchArgs { get; set; }

        [LocalizableScreenName(nameof(Resources.LaunchBrowser_IncognitoMode_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.LaunchBrowser_IncognitoMode_Description), typeof(Resources))]
        [Options(0)]
        public bool IncognitoMode { get; set; }

        [LocalizableScreenName(nameof(Resources.Timeout_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.Timeout_Description), typeof(Resources))]
        public int Timeout { get; set; } = 30;

        [LocalizableScreenName(nameof(Resources.LaunchBrowser_TabHeader_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.LaunchBrowser_TabHeader_Description), typeof(Resources))]
        [Options(1)]
        public string? TabHeader { get; set; }

        [LocalizableScreenName(nameof(Resources.LaunchBrowser_TabUrl_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.LaunchBrowser_TabUrl_Description), typeof(Resources))]
        [Options(2)]
        public string? TabUrl { get; set; }

        [LocalizableScreenName(nameof(Resources.LaunchBrowser_ExactMatch_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.LaunchBrowser_ExactMatch_Description), typeof(Resources))]
        [Options(2)]
        public bool ExactMatch { get; set; }
    }
}
