namespace BR.Core.ScriptEnvironment
{
    /// <summary>How the script being edited is running, if at all.</summary>
    public enum ScriptRunMode
    {
        /// <summary>No run: the script is being edited.</summary>
        None,

        /// <summary>A plain run: breakpoints are not honoured.</summary>
        Run,

        /// <summary>A debug run: it stops at breakpoints and can go step by step.</summary>
        Debug
    }

    /// <summary>Reads the run mode, for the code that behaves differently while a script runs or is debugged.</summary>
    public interface IRunModeGetter
    {
        ScriptRunMode RunMode { get; }

        /// <summary>True in <see cref="ScriptRunMode.Run"/> and <see cref="ScriptRunMode.Debug"/>.</summary>
        bool IsRunning { get; }

        /// <summary>Raised after the mode changes, with the new mode; not raised when it is set to the mode it has.</summary>
        event EventHandler<ScriptRunMode>? RunModeChanged;
    }

    /// <summary>Sets the run mode; the code that starts and ends runs holds it.</summary>
    public interface IRunModeSetter
    {
        void SetRunMode(ScriptRunMode mode);
    }

    /// <summary>
    /// The environment the scripts of one Studio run in: one run mode, set by whoever starts and
    /// ends the runs and read by everyone else. Thread-safe: runs end on worker threads.
    /// </summary>
    public class ScriptVariantEnvironment : IRunModeGetter, IRunModeSetter
    {
        private readonly object _lock = new();
        private ScriptRunMode _runMode;

        public ScriptRunMode RunMode
        {
            get
            {
                lock (_lock)
                {
                    return _runMode;
                }
            }
        }

        public bool IsRunning => RunMode != ScriptRunMode.None;

        public event EventHandler<ScriptRunMode>? RunModeChanged;

        /// <exception cref="ArgumentOutOfRangeException"><paramref name="mode"/> is not a member of <see cref="ScriptRunMode"/>.</exception>
        public void SetRunMode(ScriptRunMode mode)
        {
            if (!Enum.IsDefined(mode))
            {
                throw new ArgumentOutOfRangeException(nameof(mode), mode, "Not a run mode.");
            }

            lock (_lock)
            {
                if (_runMode == mode)
                {
                    return;
                }

                _runMode = mode;
            }

            // Raised outside the lock, so a handler may read the mode or set it again.
            RunModeChanged?.Invoke(this, mode);
        }
    }
}
