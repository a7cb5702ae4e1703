namespace Studio.Core;

/// <summary>
/// Feature switches of the platform the Studio is built for. Each Studio program registers one
/// implementation in Splat (the desktop program registers AvaloniaStudioPlatformOptions), and
/// views and view models read it instead of testing the platform themselves.
/// </summary>
public interface IStudioPlatformOptions
{
    /// <summary>
    /// Whether the step selection is cleared when the user navigates.
    /// </summary>
    bool ResetSelectedStepsOnNavigation { get; }

    /// <summary>
    /// Whether all extensions are offered, not only those meant for this platform.
    /// </summary>
    bool SupportsAllExtensions { get; }

    /// <summary>
    /// Whether the Git features are available.
    /// </summary>
    bool SupportsGitFeature { get; }

    /// <summary>
    /// Whether the profiler is available.
    /// </summary>
    bool SupportsProfilerFeature { get; }

    /// <summary>
    /// Whether the recorder, which turns recorded user actions into steps, is available.
    /// </summary>
    bool SupportsRecorderFeature { get; }

    /// <summary>
    /// Whether the previous recorder is available beside the current one.
    /// </summary>
    bool SupportsOldRecorderFeature { get; }

    /// <summary>
    /// Whether the data-scraping wizard is available.
    /// </summary>
    bool SupportsScrapingDataMasterFeature { get; }

    /// <summary>
    /// Whether the property editor windows leave the main window usable (true) or are modal
    /// (false).
    /// </summary>
    bool NonModalEditorWindows { get; }

    /// <summary>
    /// Whether the project information is always read from the Master server before a project
    /// is uploaded.
    /// </summary>
    bool ForceGettingProjectInfoBeforeUploading { get; }
}
