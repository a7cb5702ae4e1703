using System.Diagnostics;
using EvvivioRpa.Helpers.Processes;
using Splat;

namespace EvvivioRpa.Helpers
{
    public static class ProcessHelper
    {
        /// <summary>Starts a program through the registered <see cref="IProcessFunctions"/>, else directly.</summary>
        public static Process Start(string file, string args)
            => (Locator.Current.GetService<IProcessFunctions>() ?? new ProcessFunctions()).Start(file, args);
    }
}

namespace EvvivioRpa.Helpers.Processes
{
    /// <summary>How programs are started on this system.</summary>
    public interface IProcessFunctions
    {
        Process Start(string file, string args);
    }

    public class ProcessFunctions : IProcessFunctions
    {
        public Process Start(string file, string args)
            => Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false })
               ?? throw new InvalidOperationException($"{file} did not start.");
    }
}

namespace EvvivioRpa.Helpers.Extensions
{
    public static class ProcessFunctionsResolverExtensions
    {
        public static IMutableDependencyResolver RegisterProcessFunctions(this IMutableDependencyResolver resolver)
        {
            resolver.RegisterLazySingleton<IProcessFunctions>(() => new ProcessFunctions());
            return resolver;
        }
    }
}

namespace EvvivioRpa.Paths.Helpers
{
    public static class AppDirectories
    {
        /// <summary>The per-user folder of the suite's data, shared by its programs.</summary>
        public static string AppData
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EvvivioRpa");

        /// <summary>Where the web drivers are installed and looked up.</summary>
        public static string PathToWebDriver => Environment.GetEnvironmentVariable("EVVIVIO_WEBDRIVERS_DIR") is { Length: > 0 } dir ? dir : Path.Combine(AppData, "WebDrivers");
    }
}
