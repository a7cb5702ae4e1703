namespace XdoLib;

/// <summary>A libxdo instance (<c>xdo_t</c>) with its own display connection; dispose it to free it.</summary>
public interface IXdo : IDisposable
{
}
