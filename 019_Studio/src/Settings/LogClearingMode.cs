namespace Studio.Settings;

/// <summary>
/// Whether the log is cleared on each run. The settings screen shows it as a check box, checked
/// for <see cref="TurnOn"/>.
/// </summary>
public enum LogClearingMode
{
    TurnOn,
    TurnOff,
}
