using NuGet.Frameworks;

namespace BR.NuGet
{
    /// <summary>The target framework the suite loads package assemblies for.</summary>
    public interface INuGetFrameworkProvider
    {
        /// <summary>The framework the suite runs on (net10.0).</summary>
        NuGetFramework TargetFramework { get; }

        /// <summary>The item whose framework fits <see cref="TargetFramework"/> best; null when none fits.</summary>
        T? GetNearest<T>(IEnumerable<T> items) where T : class, IFrameworkSpecific;
    }

    /// <summary>Loads packages for net10.0, the only runtime on the suite's machines.</summary>
    public class NuGetFrameworkProvider : INuGetFrameworkProvider
    {
        public NuGetFramework TargetFramework { get; } = NuGetFramework.Parse("net10.0");

        public T? GetNearest<T>(IEnumerable<T> items) where T : class, IFrameworkSpecific
            => NuGetFrameworkUtility.GetNearest(items, TargetFramework);
    }
}
