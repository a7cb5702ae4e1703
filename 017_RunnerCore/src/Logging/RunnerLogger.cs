using NLog;
using NLog.Config;
using NLog.Targets;

namespace Runner.Logging;

/// <summary>
/// The Runner's log, over NLog. When the application has an NLog configuration of its own (an
/// NLog.config file, say), lines go to its "Runner" logger; otherwise to a daily file
/// runner-yyyy-MM-dd.log in the "logs" folder of the Runner's per-user data folder (the folder
/// named by EVVIVIO_RUNNER_DATA_DIR, else EvvivioRpa/Runner under the local application data
/// folder).
/// </summary>
public static class RunnerLogger
{
    private const string LoggerName = "Runner";
    private const string DataDirectoryVariable = "EVVIVIO_RUNNER_DATA_DIR";

    private static readonly Lazy<Logger> Logger = new(CreateLogger, LazyThreadSafetyMode.ExecutionAndPublication);

    public static void Info(string message) => Write(LogLevel.Info, message);

    public static void Error(string message) => Write(LogLevel.Error, message);

    private static void Write(LogLevel level, string message)
    {
        try
        {
            Logger.Value.Log(level, message);
        }
        catch (Exception)
        {
            // Logging must never break the Runner.
        }
    }

    private static Logger CreateLogger()
    {
        LoggingConfiguration? configuration = LogManager.Configuration;
        if (configuration is not null && configuration.LoggingRules.Count > 0)
        {
            return LogManager.GetLogger(LoggerName);
        }

        var fileTarget = new FileTarget("runnerFile")
        {
            FileName = Path.Combine(GetLogsFolder(), "runner-${shortdate}.log"),
            Layout = "${longdate} ${level:uppercase=true} ${message}",
            CreateDirs = true,
            KeepFileOpen = false,
            Encoding = System.Text.Encoding.UTF8
        };

        var ownConfiguration = new LoggingConfiguration();
        ownConfiguration.AddRule(LogLevel.Info, LogLevel.Fatal, fileTarget);

        var factory = new LogFactory { Configuration = ownConfiguration };
        return factory.GetLogger(LoggerName);
    }

    private static string GetLogsFolder()
    {
        string? dataDirectory = Environment.GetEnvironmentVariable(DataDirectoryVariable);
        if (string.IsNullOrWhiteSpace(dataDirectory))
        {
            dataDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvvivioRpa", "Runner");
        }

        return Path.Combine(dataDirectory, "logs");
    }
}
