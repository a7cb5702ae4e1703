using System.IO.Compression;
using BR.Engine;
using BR.Logic;
using BR.Logic.Processor;
using BR.Logic.Savers;
using Newtonsoft.Json.Linq;
using QLicense;
using Robot.Core.EventArgs;

namespace Robot.Core
{
    /// <summary>Who started a robot.</summary>
    public enum RobotStartedBy
    {
        User,
        Master
    }

    /// <summary>A robot: runs a project's script and reports its life through events.</summary>
    public interface IRobotExtended : IDisposable
    {
        event EventHandler<DataReceivedEventArgs>? OnStart;

        event EventHandler<DataReceivedEventArgs>? OnStop;

        event EventHandler<DataReceivedEventArgs>? OnFinish;

        /// <summary>The log lines the steps write.</summary>
        event EventHandler<LogRobotEventArgs>? OnLocalLog;

        /// <summary>One line for each step that starts.</summary>
        event EventHandler<LogRobotEventArgs>? OnConnectionLog;

        /// <summary>The run failed; the message is the error with its stack trace.</summary>
        event EventHandler<LogRobotEventArgs>? OnRobotException;

        bool HaveLocalLicense { get; }

        void SetCompetitiveLicense(string license);

        void SetMasterVersion(Version masterVersion);

        /// <summary>
        /// Loads the project and starts its script in the background; a project that cannot be
        /// loaded throws here.
        /// </summary>
        /// <param name="path">The project file, or a zip of the project when <paramref name="isZipped"/> is set.</param>
        /// <param name="entryPoint">The script to run, relative to the project; blank for the main one.</param>
        /// <param name="parameters">A JSON object of parameter values by name.</param>
        /// <param name="reportSteps">Whether each step is reported through <see cref="OnConnectionLog"/>.</param>
        Task StartAsync(string path, string entryPoint, string parameters, bool reportSteps, bool isZipped, RobotStartedBy startedBy);

        /// <summary>Stops the run and waits for it to end.</summary>
        /// <param name="raiseStop">Whether <see cref="OnStop"/> is raised.</param>
        Task StopAsync(bool raiseStop);
    }

    public class RobotCoreExecutor : IRobotExtended
    {
        private CancellationTokenSource? _cancellation;
        private Task? _run;
        private string? _extractedDirectory;

        public event EventHandler<DataReceivedEventArgs>? OnStart;
        public event EventHandler<DataReceivedEventArgs>? OnStop;
        public event EventHandler<DataReceivedEventArgs>? OnFinish;
        public event EventHandler<LogRobotEventArgs>? OnLocalLog;
        public event EventHandler<LogRobotEventArgs>? OnConnectionLog;
        public event EventHandler<LogRobotEventArgs>? OnRobotException;

        public bool HaveLocalLicense => Validate.ValidateLicenseByPath().Status == LicenseStatus.Active;

        /// <summary>The message of the error that ended the last run.</summary>
        public string ErrorMessage { get; private set; } = string.Empty;

        /// <summary>The licence taken from the master's pool for this run; empty when none was.</summary>
        public string CompetitiveLicense { get; private set; } = string.Empty;

        public Version? MasterVersion { get; private set; }

        /// <summary>The variables of the last run.</summary>
        public Context? Context { get; private set; }

        public void SetCompetitiveLicense(string license) => CompetitiveLicense = license;

        public void SetMasterVersion(Version masterVersion) => MasterVersion = masterVersion;

        public Task StartAsync(string path, string entryPoint, string parameters, bool reportSteps, bool isZipped, RobotStartedBy startedBy)
        {
            if (_run is { IsCompleted: false })
            {
                throw new InvalidOperationException("The robot is already running.");
            }

            DeleteExtracted();
            if (isZipped)
            {
                _extractedDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                ZipFile.ExtractToDirectory(path, _extractedDirectory);
                path = _extractedDirectory;
            }

            var saver = new FileSaver(path);
            Exception? readException = null;
            var project = saver.ReadProject(ref readException);
            if (readException != null)
            {
                throw readException;
            }

            var scriptPath = string.IsNullOrWhiteSpace(entryPoint)
                ? saver.GetMainScriptPath(project!)
                : Path.Combine(saver.ProjectDirectory, entryPoint);
            var script = saver.ReadScript(scriptPath);
            var processor = new ScriptProcessor(script, Context = ReadParameters(script, parameters));
            processor.Log += (_, e) => OnLocalLog?.Invoke(this, new LogRobotEventArgs(e.Message));
            if (reportSteps)
            {
                processor.StepStarted += (_, e) =>
                    OnConnectionLog?.Invoke(this, new LogRobotEventArgs($"{e.Step.GlobalIndex}. {e.Step.Representation}"));
            }

            ErrorMessage = string.Empty;
            var cancellation = _cancellation = new CancellationTokenSource();
            OnStart?.Invoke(this, new DataReceivedEventArgs(scriptPath));
            _run = Task.Run(() =>
            {
                try
                {
                    processor.Run(cancellation.Token);
                    OnFinish?.Invoke(this, new DataReceivedEventArgs(scriptPath));
                }
                catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
                {
                }
                catch (Exception e)
                {
                    ErrorMessage = e.Message;
                    OnRobotException?.Invoke(this, new LogRobotEventArgs(e.ToString()));
                }
            });
            return Task.CompletedTask;
        }

        public async Task StopAsync(bool raiseStop)
        {
            _cancellation?.Cancel();
            if (_run != null)
            {
                await _run.ConfigureAwait(false);
            }

            if (raiseStop)
            {
                OnStop?.Invoke(this, new DataReceivedEventArgs(string.Empty));
            }
        }

        public void Dispose()
        {
            _cancellation?.Cancel();
            DeleteExtracted();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The values passed in by name. A value that does not fit the parameter's type as it is,
        /// such as a string for a number, is read as a C# expression.
        /// </summary>
        private static Context ReadParameters(Script script, string parameters)
        {
            var context = new Context();
            if (string.IsNullOrWhiteSpace(parameters))
            {
                return context;
            }

            var values = JObject.Parse(parameters);
            foreach (var parameter in script.Parameters)
            {
                if (values[parameter.Name] is not { } token)
                {
                    continue;
                }

                object? value;
                try
                {
                    value = token.ToObject(parameter.Type);
                }
                catch (Exception e) when (e is Newtonsoft.Json.JsonException or FormatException or InvalidCastException or ArgumentException)
                {
                    value = Coder.ExecuteExpression((string?)token ?? "null", script.AllNamespaces, context);
                }

                context.Set(parameter.Name, parameter.Type, value);
            }

            return context;
        }

        private void DeleteExtracted()
        {
            if (_extractedDirectory != null && Directory.Exists(_extractedDirectory))
            {
                Directory.Delete(_extractedDirectory, true);
            }

            _extractedDirectory = null;
        }
    }
}

namespace Robot.Core.EventArgs
{
    public class DataReceivedEventArgs(string? data) : System.EventArgs
    {
        public string? Data { get; } = data;
    }

    public class LogRobotEventArgs(string message) : System.EventArgs
    {
        public string Message { get; } = message;
    }

    /// <summary>What the Runner starts a robot with.</summary>
    public class StartRobotEventArgs : System.EventArgs
    {
        public string PathToFile { get; set; } = string.Empty;

        /// <summary>The script to run; blank for the project's main one.</summary>
        public string? EntryPoint { get; set; }

        public bool IsZipped { get; set; }

        /// <summary>A JSON object of parameter values by name.</summary>
        public string Parameters { get; set; } = string.Empty;

        public RobotStartedBy RobotStartedBy { get; set; }
    }
}
