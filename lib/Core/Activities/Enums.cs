namespace BR.Enums
{
    public enum PlatformCompatibilityTypes
    {
        Pocket,
        Serverless
    }

    /// <summary>First-level sort keys of <see cref="BR.Core.Attributes.PathIndexAttribute"/>.</summary>
    public static class PathHierarchy
    {
        public const int Browsers = 40;
    }

    /// <summary>Second-level sort keys under <see cref="PathHierarchy.Browsers"/>.</summary>
    public static class BrowserCategory
    {
        public const int Misc = 100;
    }

    /// <summary>
    /// How a script parameter is offered when a robot is started: its visibility in the Runner
    /// (input, read-only, hidden) and the editor the Runner shows for its value.
    /// </summary>
    [Flags]
    public enum ScriptParameterType
    {
        None = 0,
        INPUT = 1,
        READONLY = 2,
        HIDDEN = 4,
        Expression = 8,
        Output = 16,
        DateTime = 32,
        Boolean = 64,
        FilePath = 128,
        FolderPath = 256
    }
}
