/*
 * Clicks a page element that a language-model engine picks from a plain-text description. Execute
 * validates the engine, the description and the timeout. It then builds one cancellation token,
 * waits for the page to load and has HtmlElementManager collect the page's elements. The engine
 * returns an element id from that list, and the matching XPath is logged at debug level. The same
 * manager then resolves the id to a live element, which is clicked.
 */
using System.Linq;
using BR;
using BR.Core.Attributes;
using BR.Enums;
using BR.Extensions;
using EVVIVIO.GPT.Engine.Core;
using Activities.SmartWeb.Activities;
using Activities.SmartWeb.Helpers;
using Activities.SmartWeb.Properties;

namespace Activities.SmartWeb
{
    [LocalizableScreenName("SmartClick_ScreenName", typeof(Resources))]
    [LocalizableDescription("SmartClick_Description", typeof(Resources))]
    [LocalizableRepresentation("SmartClick_Representation", typeof(Resources))]
    [Image(typeof(SmartClick), "Activities.SmartWeb.Icons.ClickAI.svg")]
    [PathIndex(40, 105)]
    public sealed class SmartClick : ABrowserWithGPTEngineActivity
    {
        #region Properties
        /// <summary>
        /// Description for HTML element to click.
        /// </summary>
        [LocalizableScreenName("SmartClick_ElementDescription_ScreenName", typeof(Resources))]
        [LocalizableDescription("SmartClick_ElementDescription_Description", typeof(Resources))]
        [IsRequired(true)]
        [VisualProvider(typeof(SmartWebProvider))]
        public string ElementDescription
        {
            get;
            set;
        }

        #endregion

        #region Override Methods

        /// <inheritdoc/>
        public override void Execute(int? optionID)
        {
            // These checks run before any browser work, so a misconfigured activity fails with a
            // PropertyException that names the offending property.
            if (this.GPTEngine is null) throw new PropertyException(nameof(this.GPTEngine), Resources.SmartClick_Message_GPTEngineIsNull);
            if (string.IsNullOrWhiteSpace(this.ElementDescription)) throw new PropertyException(nameof(this.ElementDescription), Resources.SmartClick_Message_ElementDescriptionIsEmpty);
            if (this.TimeoutSeconds <= 0) throw new PropertyException(nameof(this.TimeoutSeconds), Resources.SmartClick_Message_TimeoutSecondsInvalid);

            // One token, derived from the activity's token and the timeout, is passed to every
            // later step: the load wait, element collection, the engine request and the click.
            var cancellationToken = this.CancellationToken.WithTimeout(TimeSpan.FromMilliseconds(this.TimeoutMilliseconds)).Token;
            this.Browser.WaitLoad(cancellationToken, this.TimeoutMilliseconds);

            var elementManager = new HtmlElementManager(this.Browser, this.TimeoutMilliseconds);
            var htmlElements = elementManager.GetHtmlElements(cancellationToken);

            // .Result blocks until the engine answers. A null or blank id ends the activity with
            // the ElementNotFound message.
            var elementId = this.GPTEngine.FindClickableElement(htmlElements, this.ElementDescription, cancellationToken).Result;
            if (string.IsNullOrWhiteSpace(elementId))
                throw new Exception(string.Format(Resources.SmartClick_Message_ElementNotFound, this.ElementDescription));

            // The XPath is used only for logging. If no collected element has the returned id,
            // xpath is null and string.Format fills that slot with an empty string instead of
            // failing.
            var xpath = htmlElements.FirstOrDefault(x => x.Id == elementId)?.XPath;
            var message = string.Format(Resources.SmartClick_Message_ResponseFromLLM, xpath);
            this.Logger.Debug(message);

            // The element is resolved by id through the manager, not by the logged XPath. A null
            // result gets the same not-found message as a blank id.
            var webElement = elementManager.GetWebElement(elementId, cancellationToken);
            if (webElement is null)
                throw new Exception(string.Format(Resources.SmartClick_Message_ElementNotFound, this.ElementDescription));
            // The click uses a fixed 10000 argument that does not depend on TimeoutSeconds, and it
            // still receives the shared token.
            webElement.Click(10000, cancellationToken);
        }
        #endregion
    }
}
