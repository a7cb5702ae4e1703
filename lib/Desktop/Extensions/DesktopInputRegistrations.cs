using Desktop.Core.Input;
using Desktop.Core.Keyboard;
using Splat;

namespace Desktop.Core.Extensions;

/// <summary>Registers the X11 keyboard and input-blocking services.</summary>
public static class DesktopInputRegistrations
{
    /// <summary>
    /// Registers <see cref="IBlockInputProvider"/> as a lazy singleton over XInput 2. Resolving it on another
    /// operating system throws <see cref="PlatformNotSupportedException"/>.
    /// </summary>
    public static IMutableDependencyResolver RegisterBlockInputProvider(this IMutableDependencyResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        resolver.RegisterLazySingleton<IBlockInputProvider>(() => OperatingSystem.IsLinux()
            ? new X11BlockInputProvider()
            : throw new PlatformNotSupportedException());
        return resolver;
    }

    /// <summary>
    /// Registers <see cref="IKeyboardEmulator"/> as a lazy singleton over libxdo. Resolving it on another operating
    /// system throws <see cref="PlatformNotSupportedException"/>.
    /// </summary>
    public static IMutableDependencyResolver RegisterKeyboardEmulator(this IMutableDependencyResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        resolver.RegisterLazySingleton<IKeyboardEmulator>(() => OperatingSystem.IsLinux()
            ? new X11KeyboardEmulator()
            : throw new PlatformNotSupportedException());
        return resolver;
    }
}
