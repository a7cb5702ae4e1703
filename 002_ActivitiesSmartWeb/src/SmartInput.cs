/*
 * Types text into a page element that a language-model engine picks from a plain-text description.
 * It follows the same sequence as SmartClick: validate, derive one timeout token, wait for the
 * page to load, collect elements, ask the engine for an element id, log its XPath and resolve the
 * id to a live element. The option id then chooses the text source. Option 0 sends InputText as
 * is, and option 1 unwraps SecureInputText before sending it. GetRepresentation builds the
 * designer label for the chosen option from property names only.
 */
using System.Linq;
using System.Net;
using System.Security;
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
    /// <summary>
    /// The two listed options match the Options(0) and Options(1) attributes on InputText and
    /// SecureInputText. They are also the optionID values handled in Execute and GetRepresentation.
    /// </summary>
    [LocalizableScreenName("SmartInput_ScreenName", typeof(Resources))]
    [LocalizableDescription("SmartInput_Description", typeof(Resources))]
    [LocalizableRepresentation("SmartInput_Representation", typeof(Resources))]
    [LocalizableOptionList(typeof(Resources), "SmartInput_Option0", "SmartInput_Option1")]
    [Image(typeof(SmartInput), "Activities.SmartWeb.Icons.InputAI.svg")]
    [PathIndex(40, 125)]
    public sealed class SmartInput : ABrowserWithGPTEngineActivity
    {
        #region Properties
        /// <summary>
        /// Description for HTML element to write.
        /// </summary>
        [LocalizableScreenName("SmartInput_ElementDescription_ScreenName", typeof(Resources))]
        [LocalizableDescription("SmartInput_ElementDescription_Description", typeof(Resources))]
        [IsRequired(true)]
        [VisualProvider(typeof(SmartWebProvider))]
        public string ElementDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Input text
        /// </summary>
        [LocalizableScreenName("SmartInput_InputText_ScreenName", typeof(Resources))]
        [LocalizableDescription("SmartInput_InputText_Description", typeof(Resources))]
        [Options(0)]
        [IsRequired(true)]
        public string InputText
        {
            get;
            set;
        }

        /// <summary>
        /// Input sensitive text.
        /// </summary>
        [LocalizableScreenName("SmartInput_SecureInputText_ScreenName", typeof(Resources))]
        [LocalizableDescription("SmartInput_SecureInputText_Description", typeof(Resources))]
        [Options(1)]
        [IsRequired(true)]
        public SecureString SecureInputText
        {
            // The text stays a SecureString until Execute converts it to a plain string, and only
            // inside the option 1 branch.
            get;
            set;
        }
        #endregion

        #region Override Methods

        /// <inheritdoc/>
        public override void Execute(int? optionID)
        {
            if (this.GPTEngine is null) throw new PropertyException(nameof(this.GPTEngine), Resources.SmartInput_Message_GPTEngineIsNull);
            if (string.IsNullOrWhiteSpace(this.ElementDescription)) throw new PropertyException(nameof(this.ElementDescription), Resources.SmartInput_Message_ElementDescriptionIsEmpty);
            // These checks mirror SmartClick's. Only the description is validated here, not the
            // text to type.
            if (this.TimeoutSeconds <= 0) throw new PropertyException(nameof(this.TimeoutSeconds), Resources.SmartInput_Message_TimeoutSecondsInvalid);

            var cancellationToken = this.CancellationToken.WithTimeout(TimeSpan.FromMilliseconds(this.TimeoutMilliseconds)).Token;
            this.Browser.WaitLoad(cancellationToken, this.TimeoutMilliseconds);

            var elementManager = new HtmlElementManager(this.Browser, this.TimeoutMilliseconds);
            var htmlElements = elementManager.GetHtmlElements(cancellationToken);

            // The engine's FindInputElement call is used here instead of FindClickableElement. A
            // null or blank id ends the activity before any element lookup.
            var elementId = this.GPTEngine.FindInputElement(htmlElements, this.ElementDescription, cancellationToken).Result;
            if (string.IsNullOrWhiteSpace(elementId))
                throw new Exception(string.Format(Resources.SmartInput_Message_ElementNotFound, this.ElementDescription));

            // The XPath serves only the debug log. When no collected element carries the id, it is
            // null and formats as an empty slot.
            var xpath = htmlElements.FirstOrDefault(x => x.Id == elementId)?.XPath;
            var message = string.Format(Resources.SmartInput_Message_ResponseFromLLM, xpath);
            this.Logger.Debug(message);

            // The id is resolved to a live element through the same manager that produced the
            // list. A null result reports the not-found message.
            var webElement = elementManager.GetWebElement(elementId, cancellationToken);
            if (webElement is null)
                throw new Exception(string.Format(Resources.SmartInput_Message_ElementNotFound, this.ElementDescription));

            // An optionID other than 0 or 1, including null, matches no case. The element is still
            // located, but nothing is typed.
            switch (optionID)
            {
                case 0:
                    {
                        webElement.SendKeys(this.InputText);
                        break;
                    }
                case 1:
                    {
                        // A NetworkCredential with an empty user name serves only to turn the
                        // SecureString into a plain string through its Password property.
                        webElement.SendKeys(new NetworkCredential(string.Empty, this.SecureInputText).Password);
                        break;
                    }
            }
        }

        /// <inheritdoc/>
        public override string GetRepresentation(int? optionID)
        {
            // Only property names are inserted, never their values. For example, option 0 fills
            // its template with "InputText" and "ElementDescription". Any other option id yields
            // an empty label.
            return optionID switch
            {
                0 => string.Format(Resources.SmartInput_Representation_Option0, nameof(this.InputText), nameof(this.ElementDescription)),
                1 => string.Format(Resources.SmartInput_Representation_Option1, nameof(this.SecureInputText), nameof(this.ElementDescription)),
                _ => string.Empty
            };
        }
        #endregion
    }
}
