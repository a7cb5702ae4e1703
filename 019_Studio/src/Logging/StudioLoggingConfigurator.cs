using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Studio.Logging;

/// <summary>
/// Sets up the Studio's NLog logging: every logger writes Info and above to a daily file
/// studio-yyyy-MM-dd.log in <see cref="LogsFolder"/>, the folder that the About screen packs
/// when the user exports the logs.
/// </summary>
internal static class StudioLoggingConfigurator
{
    private const string DataDirectoryVariable = "EVVIVIO_STUDIO_DATA_DIR";
    private const string FileTargetName = "studioFile";

    /// <summary>
    /// How many daily files are kept; older ones are deleted when a new day's file starts.
    /// </summary>
    private const int KeptLogFiles = 30;

    private static readonly object Sync = new();

    /// <summary>
    /// The Studio's per-user data folder: the folder named by EVVIVIO_STUDIO_DATA_DIR when it is
    /// set, else EvvivioRpa/Studio under the local application data folder.
    /// </summary>
    private static string DataDirectory
    {
        get
        {
            var dataDirectory = Environment.GetEnvironmentVariable(DataDirectoryVariable);

            if (string.IsNullOrWhiteSpace(dataDirectory))
            {
                dataDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "EvvivioRpa",
                    "Studio");
            }

            return dataDirectory;
        }
    }

    /// <summary>
    /// The folder of the Studio's log files, "logs" in <see cref="DataDirectory"/>. Configure
    /// creates it, so the About screen finds it even before the first line is written.
    /// </summary>
    internal static string LogsFolder => Path.Combine(DataDirectory, "logs");

    /// <summary>
    /// Creates <see cref="LogsFolder"/> and adds the Studio's log file to the NLog configuration.
    /// A configuration that NLog loaded by itself (an NLog.config beside the program) is kept, and
    /// the file is added to it. Calling this again does nothing. A folder that cannot be created
    /// does not stop the Studio: NLog then writes nothing and says so only in its internal log.
    /// </summary>
    internal static void Configure()
    {
        lock (Sync)
        {
            try
            {
                Directory.CreateDirectory(LogsFolder);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // NLog tries again (CreateDirs) with every line it writes.
            }

            var configuration = LogManager.Configuration ?? new LoggingConfiguration();

            if (configuration.FindTargetByName(FileTargetName) is not null)
            {
                return;
            }

            var fileTarget = new FileTarget(FileTargetName)
            {
                FileName = Path.Combine(LogsFolder, "studio-${shortdate}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${logger} ${message}${onexception:inner=${newline}${exception:format=tostring}}",
                Encoding = Encoding.UTF8,
                CreateDirs = true,
                KeepFileOpen = false,
                MaxArchiveFiles = KeptLogFiles,
            };

            configuration.AddTarget(fileTarget);
            configuration.AddRule(LogLevel.Info, LogLevel.Fatal, fileTarget);

            // Assigning the configuration again makes NLog apply the new target and rule.
            LogManager.Configuration = configuration;
        }
    }
}
