using System.Collections.Generic;
using System.Text.Json;

namespace EVVIVIO.GPT.Engine.Core
{
    /// <summary>
    /// A page element as the smart web steps collect it and send it to the GPT service.
    /// </summary>
    public class HtmlElement
    {
        private static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true };

        /// <summary>The id the steps give the element to find it again; not the page's id attribute.</summary>
        public string Id { get; set; }

        /// <summary>The tag name, lower case.</summary>
        public string Type { get; set; }

        public string XPath { get; set; }

        /// <summary>The XPath of the parent element.</summary>
        public string Parent { get; set; }

        /// <summary>The element's visible text.</summary>
        public string Text { get; set; }

        public Dictionary<string, string> Attributes { get; set; } = new();

        /// <summary>
        /// Reads the JSON array that the page script returns: one object per element, with the
        /// members above.
        /// </summary>
        public static HtmlElement[] GetHtmlElements(string json)
            => string.IsNullOrWhiteSpace(json) ? [] : JsonSerializer.Deserialize<HtmlElement[]>(json, ReadOptions) ?? [];
    }
}
