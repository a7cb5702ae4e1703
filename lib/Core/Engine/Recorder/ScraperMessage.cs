using BR.Recorder;

namespace BR.Engine.Recorder
{
    /// <summary>
    /// The scraper's result: the <c>pointpath</c> XML of the columns (name and XPath of each), and
    /// where they were picked.
    /// </summary>
    public sealed class ScraperMessage
    {
        public RecorderOrPickerMode PickerMode { get; set; }

        public string PointPath { get; set; } = "";

        public string? NextPageXPath { get; set; }
    }
}
