using System.Runtime.InteropServices;

namespace Evvivio.SystemInformation.Abstractions
{
    /// <summary>The operating system, architecture and runtime identifier the process runs on.</summary>
    public interface IRuntimeInformationProvider
    {
        bool IsOSPlatform(OSPlatform platform);

        Architecture OSArchitecture { get; }

        Architecture ProcessArchitecture { get; }

        /// <summary>The portable runtime identifier, such as <c>linux-x64</c> or <c>win-x64</c>.</summary>
        string RuntimeIdentifier { get; }

        string OSDescription { get; }

        string FrameworkDescription { get; }
    }

    /// <summary><see cref="IRuntimeInformationProvider"/> over <see cref="RuntimeInformation"/>.</summary>
    public class SystemRuntimeInformationProvider : IRuntimeInformationProvider
    {
        public bool IsOSPlatform(OSPlatform platform) => RuntimeInformation.IsOSPlatform(platform);

        public Architecture OSArchitecture => RuntimeInformation.OSArchitecture;

        public Architecture ProcessArchitecture => RuntimeInformation.ProcessArchitecture;

        public string RuntimeIdentifier => RuntimeInformation.RuntimeIdentifier;

        public string OSDescription => RuntimeInformation.OSDescription;

        public string FrameworkDescription => RuntimeInformation.FrameworkDescription;
    }
}
