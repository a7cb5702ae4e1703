using Desktop.Core.Mouse;
using Splat;
using XdoLib;

namespace Desktop.Core.Extensions;

/// <summary>Registers the X11 desktop services.</summary>
public static class DesktopRegistrations
{
    /// <summary>
    /// Registers <see cref="IXdoFactory"/> as a lazy singleton over libxdo. Resolving it on another
    /// operating system throws <see cref="PlatformNotSupportedException"/>.
    /// </summary>
    public static IMutableDependencyResolver RegisterXdo(this IMutableDependencyResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        resolver.RegisterLazySingleton<IXdoFactory>(() => OperatingSystem.IsLinux()
            ? new XdoFactory()
            : throw new PlatformNotSupportedException());
        return resolver;
    }

    /// <summary>
    /// Registers <see cref="IMouseEmulator"/> as a lazy singleton over XTEST. Resolving it on another
    /// operating system throws <see cref="PlatformNotSupportedException"/>.
    /// </summary>
    public static IMutableDependencyResolver RegisterMouseEmulator(this IMutableDependencyResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        resolver.RegisterLazySingleton<IMouseEmulator>(() => OperatingSystem.IsLinux()
            ? new X11MouseEmulator()
            : throw new PlatformNotSupportedException());
        return resolver;
    }
}
