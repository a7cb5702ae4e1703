namespace Desktop.Core.Input;

/// <summary>A key of the keyboard went down or up.</summary>
public interface IKeyboardEvent
{
}

/// <summary>A keyboard event that tells which key it was.</summary>
public interface IKeyboardEventV2 : IKeyboardEvent
{
    /// <summary>The X keysym of the key in its first (unshifted) level, e.g. 0xff1b for Escape.</summary>
    uint KeySym { get; }
}
