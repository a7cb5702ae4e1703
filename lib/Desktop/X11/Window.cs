namespace EVVIVIO.X11;

/// <summary>An X resource identifier (the C type <c>XID</c>, an unsigned long).</summary>
/// <param name="Value">The raw identifier; zero is <c>None</c>.</param>
public readonly record struct XID(nuint Value);

/// <summary>An X window; <c>default</c> stands for no window (<c>None</c>).</summary>
/// <param name="Value">The window's resource identifier.</param>
public readonly record struct Window(XID Value)
{
    /// <summary>Makes a window from its raw identifier.</summary>
    internal Window(nuint value) : this(new XID(value))
    {
    }

    /// <summary>The raw identifier, as the native calls take it.</summary>
    internal nuint Id => Value.Value;
}
