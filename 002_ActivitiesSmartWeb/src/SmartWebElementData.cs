using Web.Core.VisualProvider;

namespace Activities.SmartWeb
{
    /// <summary>A picked web element with the description the GPT service wrote of it.</summary>
    public class SmartWebElementData : WebElementData
    {
        public SmartWebElementData(WebElementData data) : base(data)
        {
        }

        public string Description { get; set; } = string.Empty;
    }
}
