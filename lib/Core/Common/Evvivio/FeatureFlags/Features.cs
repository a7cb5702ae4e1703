namespace Evvivio.Common.FeatureFlags
{
    /// <summary>
    /// Switches read through <see cref="RpaFeatureManager"/>.
    /// </summary>
    public enum Features
    {
        /// <summary>Launch activities drive the browser through the suite's extension (CoreBrowser) instead of the old browser types.</summary>
        WebModernization,

        /// <summary>CoreBrowser's element search sends its request; with the flag off it returns no elements.</summary>
        SKIP_FIRST_ELEMENTS_AFTER_NAVIGATE,

        /// <summary>Selenium Chrome loads the first .crx of its extensions folder, which must then exist.</summary>
        BrowserExtensions,

        /// <summary>The Studio window hides while the recorder runs.</summary>
        StudioKeepVisible,

        /// <summary>Project archives are read with UTF-8 entry names.</summary>
        UTF8ForZip
    }
}
