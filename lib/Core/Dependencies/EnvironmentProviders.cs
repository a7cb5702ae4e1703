namespace Evvivio.SystemInformation.Abstractions
{
    /// <summary>The environment variables of the process.</summary>
    public interface IEnvironmentVariableProvider
    {
        /// <summary>The variable's value; null when it is not set.</summary>
        string? GetEnvironmentVariable(string name);
    }

    /// <summary><see cref="IEnvironmentVariableProvider"/> over <see cref="Environment"/>.</summary>
    public sealed class SystemEnvironmentVariableProvider : IEnvironmentVariableProvider
    {
        public static SystemEnvironmentVariableProvider Instance { get; } = new();

        private SystemEnvironmentVariableProvider()
        {
        }

        public string? GetEnvironmentVariable(string name) => Environment.GetEnvironmentVariable(name);
    }

    /// <summary>The user, the machine and the special folders the process runs with.</summary>
    public interface IEnvironmentProvider
    {
        string MachineName { get; }

        string UserName { get; }

        /// <summary>The folder's path; empty when the system has no such folder.</summary>
        string GetFolderPath(Environment.SpecialFolder folder);
    }

    /// <summary><see cref="IEnvironmentProvider"/> over <see cref="Environment"/>.</summary>
    public sealed class SystemEnvironmentProvider : IEnvironmentProvider
    {
        public static SystemEnvironmentProvider Instance { get; } = new();

        private SystemEnvironmentProvider()
        {
        }

        public string MachineName => Environment.MachineName;

        public string UserName => Environment.UserName;

        public string GetFolderPath(Environment.SpecialFolder folder)
            => Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify);
    }
}
