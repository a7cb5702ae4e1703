/*
 * AElementActivity holds the search settings and FindElement, and the Execute methods of
 * ClickElement and SendKeysInElement call FindElement first. The search and the click both wait up
 * to Timeout seconds and check the step's cancellation token while they wait.
 */
using BR.Core.Attributes;
using Activities.Web.Properties;
using Web.Core;

namespace Activities.Web
{
    /// <summary>Base of the steps that act on an element of the browser's page.</summary>
    public abstract class AElementActivity : ABrowserActivity
    {
        [LocalizableScreenName(nameof(Resources.SearchBy_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SearchBy_Description), typeof(Resources))]
        public ElementSearchBy SearchBy { get; set; } = ElementSearchBy.XPath;

        [LocalizableScreenName(nameof(Resources.SearchString_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SearchString_Description), typeof(Resources))]
        [IsRequired(true)]
        public string SearchString { get; set; } = string.Empty;

        [LocalizableScreenName(nameof(Resources.Timeout_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.Timeout_Description), typeof(Resources))]
        public int Timeout { get; set; } = 10;

        /// <summary>The element, waited for up to <see cref="Timeout"/> seconds.</summary>
        protected WebElement FindElement()
        {
            // Checks Browser against null before it is used.
            BR.PropertyException.ThrowIfNull(Browser, nameof(Browser));
            return Browser.FindElement(SearchString, SearchBy, Timeout * 1000,
                () => CancellationToken.ThrowIfCancellationRequested(), CancellationToken);
        }
    }

    /// <summary>Step that clicks an element of the page.</summary>
    [LocalizableScreenName(nameof(Resources.ClickElement_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.ClickElement_Description), typeof(Resources))]
    [LocalizablePath(nameof(Resources.WebBrowserActivity_Path), typeof(Resources))]
    public class ClickElement : AElementActivity
    {
        public override void Execute(int? optionID) => FindElement().Click(Timeout * 1000, CancellationToken);
    }

    /// <summary>Step that types keys into an element of the page.</summary>
    [LocalizableScreenName(nameof(Resources.SendKeysInElement_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.SendKeysInElement_Description), typeof(Resources))]
    [LocalizablePath(nameof(Resources.WebBrowserActivity_Path), typeof(Resources))]
    public class SendKeysInElement : AElementActivity
    {
        [LocalizableScreenName(nameof(Resources.SendKeysInElement_Keys_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SendKeysInElement_Keys_Description), typeof(Resources))]
        public string? Keys { get; set; }

        /// <summary>
        /// A null Keys sends an empty string instead of failing.
        /// </summary>
        public override void Execute(int? optionID) => FindElement().SendKeys(Keys ?? string.Empty);
    }
}
