namespace Evvivio.Common.FeatureFlags
{
    /// <summary>
    /// Tells which <see cref="Features"/> are on. The set is fixed at build time.
    /// </summary>
    public sealed class RpaFeatureManager
    {
        // The web jobs need the first two: without WebModernization the launch activities fall back
        // to the old browser types, which the suite no longer has, and without
        // SKIP_FIRST_ELEMENTS_AFTER_NAVIGATE the CoreBrowser's element search finds nothing.
        // BrowserExtensions stays off because it requires an extensions folder that is not shipped.
        private static readonly HashSet<Features> EnabledFeatures =
        [
            Features.WebModernization,
            Features.SKIP_FIRST_ELEMENTS_AFTER_NAVIGATE
        ];

        private RpaFeatureManager()
        {
        }

        public static RpaFeatureManager Default { get; } = new();

        public bool IsEnabled(Features feature) => EnabledFeatures.Contains(feature);
    }
}
