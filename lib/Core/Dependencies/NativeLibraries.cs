using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Evvivio.SystemInformation.Abstractions;

namespace EvvivioRpa.Assemblies
{
    /// <summary>Finds the native libraries that a package ships for this machine.</summary>
    public interface INativeLibrarySearcher
    {
        /// <summary>
        /// The files of <c>runtimes/&lt;rid&gt;/native</c> in the extracted package's folder, for the first runtime
        /// identifier of this machine's chain that has any; empty when the package has none.
        /// </summary>
        IReadOnlyList<string> FindNativeLibraries(string packageFolder);
    }

    public class NativeLibrarySearcher : INativeLibrarySearcher
    {
        private readonly IRuntimeIdentifierHelper _runtimeIdentifiers;

        public NativeLibrarySearcher()
            : this(new RuntimeIdentifierHelper(new SystemRuntimeInformationProvider()))
        {
        }

        public NativeLibrarySearcher(IRuntimeIdentifierHelper runtimeIdentifiers)
        {
            _runtimeIdentifiers = runtimeIdentifiers;
        }

        public IReadOnlyList<string> FindNativeLibraries(string packageFolder)
        {
            foreach (var rid in _runtimeIdentifiers.GetRuntimeIdentifierChain())
            {
                var folder = Path.Combine(packageFolder, "runtimes", rid, "native");
                if (Directory.Exists(folder) && Directory.GetFiles(folder) is { Length: > 0 } files)
                {
                    return files;
                }
            }

            return Array.Empty<string>();
        }
    }

    /// <summary>The native libraries of loaded packages, so that the packages' <c>DllImport</c>s find them.</summary>
    public interface INativeLibraryManager
    {
        /// <summary>Makes the library file known by its name; a later file of the same name takes its place.</summary>
        void Register(string path);

        /// <summary>
        /// Loads the registered library that <paramref name="libraryName"/> names, as a <c>DllImport</c> names it: with
        /// or without the <c>lib</c> prefix, the extension and a version suffix. False when none is registered.
        /// </summary>
        /// <exception cref="DllNotFoundException">The registered file can't be loaded.</exception>
        bool TryLoad(string libraryName, out IntPtr handle);
    }

    public partial class NativeLibraryManager : INativeLibraryManager
    {
        private readonly Dictionary<string, string> _paths = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IntPtr> _handles = new(StringComparer.Ordinal);

        public void Register(string path)
        {
            var fullPath = Path.GetFullPath(path);
            lock (_paths)
            {
                _paths[BaseName(fullPath)] = fullPath;
            }
        }

        public bool TryLoad(string libraryName, out IntPtr handle)
        {
            lock (_paths)
            {
                if (!_paths.TryGetValue(BaseName(libraryName), out var path))
                {
                    handle = IntPtr.Zero;
                    return false;
                }

                if (!_handles.TryGetValue(path, out handle))
                {
                    handle = NativeLibrary.Load(path);
                    _handles[path] = handle;
                }

                return true;
            }
        }

        /// <summary><c>/x/libfoo.so.1.2</c>, <c>libfoo.so</c>, <c>foo.dll</c>, <c>libfoo.dylib</c> and <c>foo</c> all give <c>foo</c>.</summary>
        private static string BaseName(string name)
            => LibraryName().Match(Path.GetFileName(name)).Groups["name"].Value;

        [GeneratedRegex(@"^(?:lib(?=.))?(?<name>.+?)(?:\.so(?:\.\d+)*|\.dll|\.dylib)?$", RegexOptions.IgnoreCase)]
        private static partial Regex LibraryName();
    }
}
