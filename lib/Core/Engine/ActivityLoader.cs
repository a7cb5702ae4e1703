using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.Loader;
using Evvivio.Activities.Metadata;

namespace BR.Engine.Helper
{
    /// <summary>Finds the activities that scripts can use.</summary>
    public interface IActivityLoader
    {
        /// <summary>
        /// The public, non-abstract <see cref="BR.Core.Activity"/> types of the application's own
        /// activity assemblies and of the packages loaded so far, each once, by full name.
        /// </summary>
        IReadOnlyList<Type> GetActivityTypes();

        /// <summary>Raised when packages are loaded, so that the list is read again.</summary>
        event EventHandler? ActivitiesChanged;
    }

    /// <summary>
    /// <see cref="IActivityLoader"/> over the application's folder and the local dependency store.
    /// The application's activity assemblies are the assembly of <see cref="BR.Core.Activity"/> and
    /// every assembly of the folder that references it; they are found from their metadata, without
    /// loading the others, and loaded once, on the first call.
    /// </summary>
    public class ActivityLoader : IActivityLoader
    {
        private readonly ILocalDependencyStore _store;
        private readonly Lazy<IReadOnlyList<Assembly>> _applicationAssemblies;

        public ActivityLoader(ILocalDependencyStore store)
            : this(store, AppContext.BaseDirectory)
        {
        }

        /// <param name="applicationFolder">The folder whose activity assemblies are loaded.</param>
        public ActivityLoader(ILocalDependencyStore store, string applicationFolder)
        {
            _store = store;
            _applicationAssemblies = new Lazy<IReadOnlyList<Assembly>>(() => LoadActivityAssemblies(applicationFolder));
            _store.Changed += (_, _) => ActivitiesChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? ActivitiesChanged;

        public IReadOnlyList<Type> GetActivityTypes()
            => _applicationAssemblies.Value.SelectMany(LoadableTypes)
                .Where(IsActivity)
                .Concat(_store.GetActivityTypes())
                .DistinctBy(t => t.AssemblyQualifiedName)
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .ToList();

        private static bool IsActivity(Type type)
            => type.IsPublic && !type.IsAbstract && !type.ContainsGenericParameters && typeof(BR.Core.Activity).IsAssignableFrom(type);

        private static IReadOnlyList<Assembly> LoadActivityAssemblies(string folder)
        {
            var core = typeof(BR.Core.Activity).Assembly;
            var coreName = core.GetName().Name!;
            var assemblies = new List<Assembly> { core };
            if (!Directory.Exists(folder))
            {
                return assemblies;
            }

            foreach (var path in Directory.EnumerateFiles(folder, "*.dll").Order(StringComparer.Ordinal))
            {
                if (!ReferencesAssembly(path, coreName))
                {
                    continue;
                }

                try
                {
                    assemblies.Add(Load(path));
                }
                catch (Exception e) when (e is IOException or BadImageFormatException or FileLoadException)
                {
                    // An assembly that can't be loaded brings no activities; the others still do.
                }
            }

            return assemblies.Distinct().ToList();
        }

        /// <summary>The assembly by its name when the application knows it (so it is not loaded twice), else from the file.</summary>
        private static Assembly Load(string path)
        {
            var name = AssemblyName.GetAssemblyName(path);
            try
            {
                return AssemblyLoadContext.Default.LoadFromAssemblyName(name);
            }
            catch (FileNotFoundException)
            {
                return AssemblyLoadContext.Default.LoadFromAssemblyPath(Path.GetFullPath(path));
            }
        }

        /// <summary>Whether the file is an assembly that references <paramref name="referenceName"/>; read from its metadata only.</summary>
        private static bool ReferencesAssembly(string path, string referenceName)
        {
            try
            {
                using var stream = File.OpenRead(path);
                using var reader = new PEReader(stream);
                if (!reader.HasMetadata)
                {
                    return false;
                }

                var metadata = reader.GetMetadataReader();
                return metadata.IsAssembly
                       && metadata.AssemblyReferences.Any(r => metadata.StringComparer.Equals(metadata.GetAssemblyReference(r).Name, referenceName));
            }
            catch (Exception e) when (e is IOException or BadImageFormatException or UnauthorizedAccessException or InvalidOperationException)
            {
                return false;
            }
        }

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
