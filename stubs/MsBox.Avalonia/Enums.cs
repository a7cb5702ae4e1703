// Stand-in for the MessageBox.Avalonia package (not served by any registry): the enums its callers use.
namespace MsBox.Avalonia.Enums;

/// <summary>The set of buttons a standard box shows.</summary>
public enum ButtonEnum
{
    Ok,
    OkCancel,
    YesNo,
    YesNoCancel
}

/// <summary>The button the user pressed; None when the box was closed with no button and has no Cancel or No.</summary>
public enum ButtonResult
{
    Ok,
    Yes,
    No,
    Cancel,
    None
}

/// <summary>The glyph shown beside the text; None shows nothing.</summary>
public enum Icon
{
    None,
    Warning,
    Error
}
