using RuntimeMasterApiVersions;

namespace Runner.Core.Services.Settings;

/// <summary>
/// Which projects the Runner takes, from two settings (environment variables, read on each use):
/// EVVIVIO_STUDIO_COMPATIBLE ("false" to refuse projects unless a master runtime is named; on
/// by default) and MasterRuntimeVersion (the version of the master runtime the projects must fit).
/// </summary>
public static class AppMasterCompatibilitySettings
{
    private const string StudioCompatibleVariable = "EVVIVIO_STUDIO_COMPATIBLE";

    /// <summary>
    /// Whether projects saved by the suite's Studio are taken as they are.
    /// </summary>
    public static bool IsEvvivioStudioCompatible
        => !bool.TryParse(Environment.GetEnvironmentVariable(StudioCompatibleVariable), out var isCompatible) || isCompatible;

    /// <summary>
    /// The master runtime version named by the setting
    /// <see cref="RuntimeMasterApiVersionsSettingsConstants.MasterRuntimeVersionKey"/>; null when it is
    /// not set or not a version.
    /// </summary>
    public static Version? MasterRuntimeVersion
        => Version.TryParse(Environment.GetEnvironmentVariable(RuntimeMasterApiVersionsSettingsConstants.MasterRuntimeVersionKey), out var version)
            ? version
            : null;
}
