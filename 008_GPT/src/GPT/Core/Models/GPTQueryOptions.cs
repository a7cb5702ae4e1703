/*
 * Settings for a completion request; a null number means that setting is unset, and a default
 * instance leaves every option null.
 */
using System.Collections.Generic;

namespace GPT.Core.Models
{
    public struct GPTQueryOptions
    {
        public float? TopP { get; set; }

        public int? MaxTokens { get; set; }

        public float? Temperature { get; set; }

        public byte[] ImageData { get; set; }
        
        public Dictionary<string, object> ExternalData { get; set; }
    }
}
