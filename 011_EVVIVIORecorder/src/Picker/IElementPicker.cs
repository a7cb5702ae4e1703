using BR.Recorder;
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace EVVIVIO.Recorder.Picker
{
    public interface IElementPicker
    {
        /// <summary>
        /// shows a highlight overlay 
        /// </summary>
        /// <param name="xpath">xpath to highlight</param>
        /// <param name="duration">how long the highlight is shown</param>
        /// <param name="cancellationToken">token</param>
        Task<HighlightResult> HighlightElementsAsync(string xpath, TimeSpan duration, CancellationToken cancellationToken = default);

        /// <summary>
        /// prompts the user to pick an element from the entire screen
        /// </summary>        
        /// <param name="cancellationToken">token</param>
        Task<ElementInformation> PickElementAsync(ElementPickOptions options, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns how many on-screen elements the given XPath matches.
        /// </summary>
        Task<int> CountMatchingElementsAsync(string xpath, CancellationToken cancellationToken = default);

        /// <summary>
        /// When an existing scraper info is passed, picking continues from it; otherwise picking
        /// starts fresh.
        /// </summary>
        Task<ScraperXPathInfo> PickStructElementsAsync(ElementPickOptions options, ScraperXPathInfo scraperXPathInfo = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// The checkPauseCancel callback is invoked during scraping so the caller can pause or stop
        /// it; maxRows of zero passes no explicit row limit.
        /// </summary>
        Task<DataTable> ScrapeStructElementsAsync(
            string xmlString,
            CancellationToken cancellationToken,
            Action checkPauseCancel,
            int maxRows = 0);
    }
}
