using System.Runtime.InteropServices;

namespace Evvivio.SystemInformation.Abstractions
{
    /// <summary>The runtime identifiers whose native and runtime-specific files fit this machine.</summary>
    public interface IRuntimeIdentifierHelper
    {
        /// <summary>
        /// Best first: the exact runtime identifier (<c>linux-x64</c>), its operating system alone (<c>linux</c>),
        /// then <c>unix</c> off Windows. A short chain, not NuGet's runtime graph.
        /// </summary>
        IReadOnlyList<string> GetRuntimeIdentifierChain();
    }

    public class RuntimeIdentifierHelper : IRuntimeIdentifierHelper
    {
        private readonly IRuntimeInformationProvider _runtime;

        public RuntimeIdentifierHelper(IRuntimeInformationProvider runtime)
        {
            _runtime = runtime;
        }

        public IReadOnlyList<string> GetRuntimeIdentifierChain()
        {
            var rid = _runtime.RuntimeIdentifier;
            var chain = new List<string> { rid, rid.Split('-')[0] };
            if (!_runtime.IsOSPlatform(OSPlatform.Windows))
            {
                chain.Add("unix");
            }

            return chain.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
