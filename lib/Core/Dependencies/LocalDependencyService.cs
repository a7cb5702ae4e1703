/*
 * Turns an extracted package folder into a LocalDependency by loading its assemblies. It first
 * tries a runtime-specific group under runtimes, walking this machine's runtime identifier chain.
 * Failing that, the framework provider picks the nearest lib group. Only .dll files placed
 * directly in the chosen folder are loaded. Each load failure is recorded through the error
 * service, and the package then counts as not loaded.
 */
using BR.NuGet;
using Evvivio.Activities.Metadata;
using Evvivio.SystemInformation.Abstractions;
using EvvivioRpa.Assemblies;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;

namespace BR.Dependencies.Services
{
    /// <summary>Loads the assemblies of an extracted package.</summary>
    public interface ILocalDependencyService
    {
        /// <summary>
        /// Loads the <c>.dll</c> files of the package's best <c>runtimes/&lt;rid&gt;/lib/&lt;framework&gt;</c> folder for
        /// this machine, else of its best <c>lib/&lt;framework&gt;</c> folder. Null, with the errors recorded in
        /// <see cref="ILoadNugetErrorService"/>, unless every one loaded.
        /// </summary>
        LocalDependency? LoadPackage(PackageIdentity identity, string installPath);
    }

    public class LocalDependencyService : ILocalDependencyService
    {
        private readonly IAssemblyLoadContextService _assemblyLoader;
        private readonly INuGetFrameworkProvider _frameworkProvider;
        private readonly IRuntimeIdentifierHelper _runtimeIdentifiers;
        private readonly ILoadNugetErrorService _errors;

        public LocalDependencyService(IAssemblyLoadContextService assemblyLoader, INuGetFrameworkProvider frameworkProvider,
            IRuntimeIdentifierHelper runtimeIdentifiers, ILoadNugetErrorService errors)
        {
            _assemblyLoader = assemblyLoader;
            _frameworkProvider = frameworkProvider;
            _runtimeIdentifiers = runtimeIdentifiers;
            _errors = errors;
        }

        public LocalDependency? LoadPackage(PackageIdentity identity, string installPath)
        {
            using var reader = new PackageFolderReader(installPath);
            // Listed once because the groups are read twice: by GetNearest and by the error
            // message.
            var libGroups = reader.GetLibItems().ToList();
            var group = SelectRuntimeGroup(reader) ?? _frameworkProvider.GetNearest(libGroups);
            // A package with no lib folders gets a null group and loads as an empty dependency
            // with no error. An error is raised only when lib folders exist but none fits.
            if (group == null && libGroups.Count > 0)
            {
                AddError(identity, $"None of its lib folders ({string.Join(", ", libGroups.Select(g => g.TargetFramework.GetShortFolderName()))}) fits {_frameworkProvider.TargetFramework.GetShortFolderName()}.");
                return null;
            }

            var assemblies = new List<System.Reflection.Assembly>();
            var failed = false;
            // Only the group folder's own .dll files: satellite resource assemblies in sub-folders are found by the runtime.
            foreach (var item in group?.Items ?? Enumerable.Empty<string>())
            {
                // "runtimes/<rid>/lib/<framework>/A.dll" splits into 5 parts and
                // "lib/<framework>/A.dll" into 3. "lib/<framework>/de/A.resources.dll" has 4 parts
                // and is skipped.
                var depth = item.StartsWith("runtimes/", StringComparison.Ordinal) ? 5 : 3;
                if (!item.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || item.Split('/').Length != depth)
                {
                    continue;
                }

                try
                {
                    assemblies.Add(_assemblyLoader.LoadFromAssemblyPath(Path.Combine(installPath, item.Replace('/', Path.DirectorySeparatorChar))));
                }
                catch (Exception e) when (e is IOException or BadImageFormatException or UnauthorizedAccessException)
                {
                    AddError(identity, $"{item}: {e.Message}", e);
                    failed = true;
                }
            }

            // One failed file makes the whole result null, even if others loaded.
            return failed ? null : new LocalDependency(identity, installPath, assemblies);
        }

        /// <summary>The best <c>runtimes/&lt;rid&gt;/lib/&lt;framework&gt;</c> group, along this machine's runtime identifier chain.</summary>
        private FrameworkSpecificGroup? SelectRuntimeGroup(PackageFolderReader reader)
        {
            var byRid = reader.GetFiles("runtimes")
                .Select(f => f.Split('/'))
                .Where(p => p.Length == 5 && p[2] == "lib")
                .GroupBy(p => (Rid: p[1], Framework: p[3]))
                .Select(g => (g.Key.Rid, Group: new FrameworkSpecificGroup(NuGetFramework.ParseFolder(g.Key.Framework), g.Select(p => string.Join('/', p)))))
                .ToList();
            if (byRid.Count == 0)
            {
                return null;
            }

            // Tries identifiers in chain order: the first one with any fitting framework wins. If
            // none fits, the null result sends LoadPackage to the lib groups.
            return _runtimeIdentifiers.GetRuntimeIdentifierChain()
                .Select(r => _frameworkProvider.GetNearest(byRid.Where(g => string.Equals(g.Rid, r, StringComparison.OrdinalIgnoreCase)).Select(g => g.Group)))
                .FirstOrDefault(g => g != null);
        }

        private void AddError(PackageIdentity identity, string message, Exception? exception = null)
            => _errors.AddError(new LoadNugetError(identity.Id, identity.Version.ToNormalizedString(), message, exception));
    }
}
