using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Loader;

namespace EvvivioRpa.Assemblies
{
    /// <summary>Loads package assemblies and finds them again by name.</summary>
    public interface IAssemblyLoadContextService
    {
        /// <summary>
        /// Loads the assembly at <paramref name="path"/>; when one of the same simple name is already
        /// loaded (by this service or by the application), that one is returned instead.
        /// </summary>
        /// <exception cref="BadImageFormatException">The file is not a .NET assembly.</exception>
        Assembly LoadFromAssemblyPath(string path);

        /// <summary>An assembly this service loaded, by simple name (case-insensitive).</summary>
        bool TryGetAssembly(string simpleName, [NotNullWhen(true)] out Assembly? assembly);

        /// <summary>The assemblies this service loaded.</summary>
        IReadOnlyCollection<Assembly> LoadedAssemblies { get; }

        /// <summary>
        /// A handler for <see cref="AppDomain.AssemblyResolve"/> that answers with the loaded assembly of the
        /// requested simple name, whatever its version; null for others.
        /// </summary>
        ResolveEventHandler AssemblyResolver { get; }
    }

    /// <summary>
    /// Loads into the default <see cref="AssemblyLoadContext"/>, so package types are seen by the script engine
    /// and share the application's own copies of common assemblies.
    /// </summary>
    public class AssemblyLoadContextService : IAssemblyLoadContextService
    {
        private readonly Dictionary<string, Assembly> _assemblies = new(StringComparer.OrdinalIgnoreCase);

        public AssemblyLoadContextService()
        {
            AssemblyResolver = Resolve;
        }

        /// <summary>
        /// Also lets the assemblies of the default context (the packages' among them) find the native libraries
        /// registered in <paramref name="nativeLibraryManager"/>, when the system's own search does not.
        /// </summary>
        public AssemblyLoadContextService(INativeLibraryManager nativeLibraryManager)
            : this()
        {
            AssemblyLoadContext.Default.ResolvingUnmanagedDll +=
                (_, name) => nativeLibraryManager.TryLoad(name, out var handle) ? handle : IntPtr.Zero;
        }

        public ResolveEventHandler AssemblyResolver { get; }

        public IReadOnlyCollection<Assembly> LoadedAssemblies
        {
            get
            {
                lock (_assemblies)
                {
                    return _assemblies.Values.ToArray();
                }
            }
        }

        public Assembly LoadFromAssemblyPath(string path)
        {
            var fullPath = Path.GetFullPath(path);
            var name = AssemblyName.GetAssemblyName(fullPath).Name
                       ?? throw new BadImageFormatException("The assembly has no name.", fullPath);
            lock (_assemblies)
            {
                if (_assemblies.TryGetValue(name, out var known))
                {
                    return known;
                }

                // The default context refuses a second assembly of a name it already holds.
                var assembly = AssemblyLoadContext.Default.Assemblies.FirstOrDefault(
                                   a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                               ?? AssemblyLoadContext.Default.LoadFromAssemblyPath(fullPath);
                _assemblies[name] = assembly;
                return assembly;
            }
        }

        public bool TryGetAssembly(string simpleName, [NotNullWhen(true)] out Assembly? assembly)
        {
            lock (_assemblies)
            {
                return _assemblies.TryGetValue(simpleName, out assembly);
            }
        }

        private Assembly? Resolve(object? sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            return name != null && TryGetAssembly(name, out var assembly) ? assembly : null;
        }
    }
}
