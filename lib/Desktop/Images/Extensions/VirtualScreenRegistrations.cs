using Splat;

namespace Images.Core.Extensions;

/// <summary>Registers the screen capture.</summary>
public static class VirtualScreenRegistrations
{
    /// <summary>
    /// Registers <see cref="IVirtualScreen"/> as a lazy singleton over X11. Resolving it on another
    /// operating system throws <see cref="PlatformNotSupportedException"/>.
    /// </summary>
    public static IMutableDependencyResolver RegisterVirtualScreen(this IMutableDependencyResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        resolver.RegisterLazySingleton<IVirtualScreen>(() => OperatingSystem.IsLinux()
            ? new X11VirtualScreen()
            : throw new PlatformNotSupportedException());
        return resolver;
    }
}
