using Desktop.Core.Input;
using Splat;

namespace Desktop.InputHooks;

/// <summary>Registers the global input hooks.</summary>
public static class HookEventListenerRegistrations
{
    /// <summary>
    /// Registers <see cref="IHookEventListener"/> as a lazy singleton over X11. Resolving it on another
    /// operating system throws <see cref="PlatformNotSupportedException"/>.
    /// </summary>
    public static IMutableDependencyResolver RegisterHookEventListener(this IMutableDependencyResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        resolver.RegisterLazySingleton<IHookEventListener>(() => OperatingSystem.IsLinux()
            ? new X11HookEventListener()
            : throw new PlatformNotSupportedException());
        return resolver;
    }
}
