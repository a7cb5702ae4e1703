/*
 * Extends the composite web element picker so that a language-model engine writes a short
 * description of the element the user selects. SelectElementAsync gets the engine from the Splat
 * service locator, checks that it is present and connected, runs the base selection and then calls
 * DescribeHTMLElement. That method finds the element again by XPath and gathers its child
 * elements. It picks the child whose XPath matches the selection, or else shares the longest
 * prefix with it, and sends that child with its siblings to the engine. The reply is reduced to
 * letters, digits and single spaces, and a non-blank result is attached as SmartWebElementData.
 */
using System.Text.RegularExpressions;
using Splat;
using BR.Enums;
using Web.Core.VisualProvider;
using Activities.SmartWeb.Properties;
using GPT.Core;
using EVVIVIO.GPT.Engine;
using EVVIVIO.GPT.Engine.Core;
using Activities.SmartWeb.Helpers;

namespace Activities.SmartWeb
{
    /// <summary>
    /// Represents a smart web provider for selecting web elements using visual interaction with a web page.
    /// </summary>
    public partial class SmartWebProvider : CompositeWebProvider
    {
        #region Fields
        /// <summary>
        /// SelectElementAsync assigns this field on every call, and DescribeHTMLElement reads it.
        /// Describing therefore relies on those checks having passed first.
        /// </summary>
        private PIXGPTEngine _engine = null!;
        #endregion

        #region Override Methods

        /// <inheritdoc/>
        public override async Task<WebElementData?> SelectElementAsync(ElementSelectorOptions options, CancellationToken cancellationToken = default)
        {
            var provider = Locator.Current.GetService<IGptEngineProvider>();
            // An engine of any other type, or no engine, leaves _engine null and raises the
            // not-configured error.
            this._engine = provider.Engine as PIXGPTEngine;

            if (this._engine is null)
            {
                throw new InvalidOperationException(Resources.SmartWebProvider_Message_EvvivioGptServerNotConfigured);
            }

            if (!await this._engine.IsConnectionEstablished(cancellationToken))
            {
                throw new InvalidOperationException(Resources.SmartWebProvider_Message_EvvivioGptServerNotConnected);
            }

            // The user selects only after both engine checks pass. A null selection returns null
            // without asking for a description.
            var selectedElement = await base.SelectElementAsync(options, cancellationToken);
            if (selectedElement is null)
            {
                return default;
            }

            var description = await this.DescribeHTMLElement(selectedElement, cancellationToken);
            // A blank description falls back to the plain base result, so the caller still gets
            // the element, just without a Description.
            if (!string.IsNullOrWhiteSpace(description))
            {
                return new SmartWebElementData(selectedElement) { Description = description };
            }

            return selectedElement;
        }
        #endregion

        #region Private Methods
        private async Task<string> DescribeHTMLElement(WebElementData webElementData, CancellationToken cancellationToken = default)
        {
            // This fixed pause before querying the page does not observe the cancellation token.
            await Task.Delay(100);

            //Retrieve the HTML element
            var webElements = await this.GetElementsByXPathAsync(webElementData.XPath, cancellationToken);
            // No element for the XPath, or a null first entry, yields an empty description rather
            // than an error.
            if (!webElements.Any())
            {
                return string.Empty;
            }

            var webElement = webElements.First();
            if (webElement is null)
            {
                return string.Empty;
            }

            //Retrieve the child HTML elements
            var child = await HtmlElementManager.GetChildHtmlElementsAsync(webElement, cancellationToken);
            HtmlElement? targetHtmlElement = null;

            //Match with exact XPath
            int foundIndex = 0;
            foreach (var element in child)
            {
                if (XPathHelper.CompareXPaths(webElementData.XPath, element.XPath))
                {
                    targetHtmlElement = element;
                    break;
                }
                else
                {
                    var token = XPathHelper.GetSharedXPathPrefixLength(webElementData.XPath, element.XPath);
                    if (token > foundIndex)
                    {
                        foundIndex = token;
                        targetHtmlElement = element;
                    }
                }
            }

            // targetHtmlElement is null when there are no children, or when no child matches
            // exactly or shares any prefix.
            if (targetHtmlElement is null)
            {
                return string.Empty;
            }

            // Every other child goes to the engine as context next to the chosen target.
            var otherChildHtmlElements = child.Where(x => x != targetHtmlElement).ToArray();

            //Request HTML element description from the GPT engine
            var elementDescription = await this._engine.DescribeHTMLElement(targetHtmlElement, otherChildHtmlElements, cancellationToken);

            return Normalize(elementDescription);
        }

        /// <summary>
        /// Replaces each character that is not a letter, digit or separator with a space, collapses
        /// whitespace runs to one space and trims the result. For example, "Submit-button (main)!"
        /// becomes "Submit button main". Null or empty input is returned unchanged.
        /// </summary>
        private static string Normalize(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var result = NonAlphanumericRegex().Replace(input, " ");
            result = MultipleSpacesRegex().Replace(result, " ");
            return result.Trim();
        }

        [GeneratedRegex(@"\s+")]
        private static partial Regex MultipleSpacesRegex();

        /// <summary>
        /// \p{Z} keeps Unicode separators only. Tabs and newlines are control characters, so they
        /// become spaces here before the whitespace collapse.
        /// </summary>
        [GeneratedRegex(@"[^\p{L}\p{N}\p{Z}]")]
        private static partial Regex NonAlphanumericRegex();
        #endregion
    }
}
