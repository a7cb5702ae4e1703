namespace UI.Flowchart.Enums;
internal enum ArrowConnectorAction
{
    /// <summary>
    /// Says whether an arrow was attached to a connector, detached from it, or only moved.
    /// </summary>
    Attached,
    Detached,

    /// <summary>
    /// Позиция стрелки изменена.
    /// </summary>
    PropertyChanged
}
