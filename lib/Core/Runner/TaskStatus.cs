namespace Runner.Core.Statuses
{
    /// <summary>
    /// State of a robot task: of a launch record (018) and of a task contact in the Runner (017).
    /// Kept here, not in Runner.Core, because 018 uses it and Runner.Core uses 018.
    /// </summary>
    public enum TaskStatus
    {
        Created,
        New,
        Ready,
        Running,
        CurrentlyRunning,
        Paused,
        Canceled,
        Complete,
        NotLoaded,
        NoFileInMaster,
        UpdatingFromGit,
        CalculatingProject,
        TaskUndefined,
        /// <summary>The last run ended with an error (a launch stopped with failure).</summary>
        Failed
    }
}
