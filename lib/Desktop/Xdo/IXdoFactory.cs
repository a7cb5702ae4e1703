namespace XdoLib;

/// <summary>Creates libxdo instances.</summary>
public interface IXdoFactory
{
    /// <summary>Creates an instance on the default display (the DISPLAY environment variable).</summary>
    IXdo Create();
}
