using BR.Dependencies;
using Evvivio.SystemInformation.Abstractions;
using EvvivioRpa.Nuget;
using NuGet.Configuration;

namespace BR.NuGet
{
    /// <summary>A package source: a feed's address or a local folder.</summary>
    /// <param name="IsFrozen">A source of the suite itself, which can't be edited, switched off or removed.</param>
    public sealed record NugetSource(string Name, string Source, bool IsEnabled, bool IsFrozen);

    /// <summary>The package sources the user works with, kept in a <c>NuGet.Config</c> file.</summary>
    public interface INuGetSettingsManager
    {
        /// <summary>The suite's own sources first, then the user's, in the file's order.</summary>
        IReadOnlyList<NugetSource> GetSources();

        /// <summary>Writes the user's sources (frozen ones are left out: they are never written), in place of those kept.</summary>
        void SaveSources(IEnumerable<NugetSource> sources);
    }

    /// <summary>
    /// Keeps the user's sources in <c>NuGet.Config</c> of the local dependency folder. The frozen sources are the local
    /// dependency folder itself and the feed of <see cref="NugetOrgService.SourceVariable"/>.
    /// </summary>
    public class NuGetSettingsManager : INuGetSettingsManager
    {
        public const string ConfigFileName = "NuGet.Config";

        public const string LocalSourceName = "Local packages";

        public const string FeedSourceName = "nuget.org";

        private readonly ILocalDependencyFolderFactory _folderFactory;
        private readonly object _lock = new();

        public NuGetSettingsManager(ILocalDependencyFolderFactory folderFactory)
        {
            _folderFactory = folderFactory;
        }

        public IReadOnlyList<NugetSource> GetSources()
        {
            var folder = _folderFactory.GetPackagesFolder();
            var frozen = new[]
            {
                new NugetSource(LocalSourceName, folder, true, true),
                new NugetSource(FeedSourceName, NugetOrgService.GetSource(SystemEnvironmentVariableProvider.Instance), true, true)
            };
            lock (_lock)
            {
                if (!File.Exists(Path.Combine(folder, ConfigFileName)))
                {
                    return frozen;
                }

                return frozen.Concat(new PackageSourceProvider(Settings.LoadSpecificSettings(folder, ConfigFileName))
                        .LoadPackageSources()
                        .Where(s => !frozen.Any(f => string.Equals(f.Name, s.Name, StringComparison.OrdinalIgnoreCase)))
                        .Select(s => new NugetSource(s.Name, s.Source, s.IsEnabled, false)))
                    .ToList();
            }
        }

        /// <exception cref="ArgumentException">Two sources have the same name.</exception>
        public void SaveSources(IEnumerable<NugetSource> sources)
        {
            var kept = sources.Where(s => !s.IsFrozen).ToList();
            if (kept.GroupBy(s => s.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1) is { } twice)
            {
                throw new ArgumentException($"Two sources are named '{twice.Key}'.", nameof(sources));
            }

            lock (_lock)
            {
                var folder = _folderFactory.GetPackagesFolder();
                var path = Path.Combine(folder, ConfigFileName);
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration />\n");
                }

                var provider = new PackageSourceProvider(Settings.LoadSpecificSettings(folder, ConfigFileName));
                provider.SavePackageSources(kept.Select(s => new PackageSource(s.Source, s.Name, s.IsEnabled)));
            }
        }
    }
}
