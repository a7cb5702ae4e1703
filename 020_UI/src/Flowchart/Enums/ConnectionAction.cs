namespace UI.Flowchart.Enums;
internal enum ConnectionAction
{
    /// <summary>
    /// Хост прикреплен к дочернему контроллу ноды.
    /// </summary>
    Attached,

    /// <summary>
    /// Хост откреплен от дочернего контроллу ноды.
    /// </summary>
    Detached
}
