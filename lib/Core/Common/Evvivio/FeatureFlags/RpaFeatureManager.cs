namespace Evvivio.Common.FeatureFlags
{
    /// <summary>
    /// Tells which <see cref="Features"/> are on. The set is fixed at build time.
    /// </summary>
    public sealed class RpaFeatureManager
    {
        // WebModernization makes the launch activities use the CoreBrowser; without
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
