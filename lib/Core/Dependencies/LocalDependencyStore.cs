using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using NuGet.Packaging.Core;

namespace Evvivio.Activities.Metadata
{
    /// <summary>A package loaded from the local dependency folder or the NuGet global packages folder.</summary>
    /// <param name="InstallPath">The folder holding the extracted package.</param>
    /// <param name="Assemblies">The assemblies loaded from it.</param>
    public sealed record LocalDependency(PackageIdentity Identity, string InstallPath, IReadOnlyList<Assembly> Assemblies);

    /// <summary>The packages loaded so far and the activity types they bring.</summary>
    public interface ILocalDependencyStore
    {
        IReadOnlyCollection<LocalDependency> Dependencies { get; }

        /// <summary>Raised after a dependency is added or replaced.</summary>
        event EventHandler? Changed;

        /// <summary>Adds the dependency, replacing one of the same package id.</summary>
        void Add(LocalDependency dependency);

        /// <summary>The dependency of a package id (case-insensitive).</summary>
        bool TryGet(string packageId, [NotNullWhen(true)] out LocalDependency? dependency);

        /// <summary>The public, non-abstract <see cref="BR.Core.Activity"/> types of the dependencies' assemblies.</summary>
        IReadOnlyList<Type> GetActivityTypes();
    }

    /// <summary>Thread-safe in-memory <see cref="ILocalDependencyStore"/>.</summary>
    public class MetadataLocalDependencyStore : ILocalDependencyStore
    {
        private readonly Dictionary<string, LocalDependency> _dependencies = new(StringComparer.OrdinalIgnoreCase);

        public IReadOnlyCollection<LocalDependency> Dependencies
        {
            get
            {
                lock (_dependencies)
                {
                    return _dependencies.Values.ToArray();
                }
            }
        }

        public event EventHandler? Changed;

        public void Add(LocalDependency dependency)
        {
            lock (_dependencies)
            {
                _dependencies[dependency.Identity.Id] = dependency;
            }

            Changed?.Invoke(this, EventArgs.Empty);
        }

        public bool TryGet(string packageId, [NotNullWhen(true)] out LocalDependency? dependency)
        {
            lock (_dependencies)
            {
                return _dependencies.TryGetValue(packageId, out dependency);
            }
        }

        public IReadOnlyList<Type> GetActivityTypes()
            => Dependencies.SelectMany(d => d.Assemblies).Distinct().SelectMany(LoadableTypes)
                .Where(t => t.IsPublic && !t.IsAbstract && typeof(BR.Core.Activity).IsAssignableFrom(t))
                .ToList();

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types whose own dependencies are missing are left out; the rest are still usable.
                return e.Types.OfType<Type>();
            }
        }
    }
}
