using BR.Enums;
using Splat;

namespace Web.Core.VisualProvider
{
    /// <summary>A picked web element: its XPath and screenshot.</summary>
    public class WebElementData : global::VisualProvider.VisualElementData
    {
        public WebElementData(string xpath) : base(xpath)
        {
        }

        /// <summary>A copy of <paramref name="data"/>, for the data that derived kinds add to it.</summary>
        public WebElementData(WebElementData data) : base(data.XPath)
        {
            ScreenShotBase64 = data.ScreenShotBase64;
        }
    }

    /// <summary>Picks and finds elements in the browsers of one kind.</summary>
    public abstract class WebVisualProviderBase
    {
        /// <summary>Whether a browser of this kind is open to pick in.</summary>
        public abstract bool IsAvailable { get; }

        /// <summary>The element the user clicks in the browser, or null when the pick is cancelled.</summary>
        public abstract Task<WebElementData?> SelectElementAsync(ElementSelectorOptions options, CancellationToken cancellationToken);

        public abstract Task<IReadOnlyCollection<WebElement>> GetElementsByXPathAsync(string xpath, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The web element picker: it picks in every open browser at once and takes the element of
    /// the first one the user clicks in.
    /// </summary>
    public class CompositeWebProvider : global::VisualProvider.IVisualProvider
    {
        private readonly IReadOnlyList<WebVisualProviderBase> _providers;

        /// <summary>The providers registered in Splat.</summary>
        public CompositeWebProvider() : this(Locator.Current.GetServices<WebVisualProviderBase>())
        {
        }

        public CompositeWebProvider(IEnumerable<WebVisualProviderBase> providers)
        {
            _providers = providers.ToList();
        }

        public virtual async Task<WebElementData?> SelectElementAsync(ElementSelectorOptions options, CancellationToken cancellationToken = default)
        {
            var available = _providers.Where(p => p.IsAvailable).ToList();
            if (available.Count == 0)
            {
                return null;
            }

            using var others = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var picks = available.Select(p => p.SelectElementAsync(options, others.Token)).ToList();
            var first = await Task.WhenAny(picks).ConfigureAwait(false);
            others.Cancel();
            return await first.ConfigureAwait(false);
        }

        async Task<global::VisualProvider.VisualElementData?> global::VisualProvider.IVisualProvider.SelectElementAsync(ElementSelectorOptions options, CancellationToken cancellationToken)
            => await SelectElementAsync(options, cancellationToken).ConfigureAwait(false);

        /// <summary>The elements that <paramref name="xpath"/> finds in the open browsers.</summary>
        public async Task<IReadOnlyCollection<WebElement>> GetElementsByXPathAsync(string xpath, CancellationToken cancellationToken = default)
        {
            var found = new List<WebElement>();
            foreach (var provider in _providers.Where(p => p.IsAvailable))
            {
                found.AddRange(await provider.GetElementsByXPathAsync(xpath, cancellationToken).ConfigureAwait(false));
            }

            return found;
        }
    }
}
