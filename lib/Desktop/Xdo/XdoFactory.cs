using System.Runtime.Versioning;

namespace XdoLib;

/// <summary>Creates <see cref="Xdo"/> instances.</summary>
[SupportedOSPlatform("linux")]
public sealed class XdoFactory : IXdoFactory
{
    /// <inheritdoc />
    public IXdo Create() => new Xdo();
}
