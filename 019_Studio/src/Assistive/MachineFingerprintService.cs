using Evvivio.Licensing;
using Splat;

namespace Studio.Assistive;

/// <summary><see cref="IFingerprintService"/> over <see cref="MachineFingerprint"/>.</summary>
public sealed class MachineFingerprintService : IFingerprintService
{
    public string GetFingerprint() => MachineFingerprint.Get();
}

public static class MachineFingerprintRegistrations
{
    /// <summary>Registers <see cref="IFingerprintService"/> as a lazy singleton over <see cref="MachineFingerprint"/>.</summary>
    public static IMutableDependencyResolver RegisterFingerprint(this IMutableDependencyResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        resolver.RegisterLazySingleton<IFingerprintService>(() => new MachineFingerprintService());
        return resolver;
    }
}
