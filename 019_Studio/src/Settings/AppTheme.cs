namespace Studio.Settings;

/// <summary>
/// Colour themes of the Studio. Light is the default value, which is also what a control's
/// <c>AppTheme</c> property holds before it is set.
/// </summary>
public enum AppTheme
{
    Light,
    Dark,
}
