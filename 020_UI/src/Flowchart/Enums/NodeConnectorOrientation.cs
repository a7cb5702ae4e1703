namespace UI.Flowchart.Enums;

public enum NodeConnectorOrientation
{
    /// <summary>
    /// NotSet is the default value, so an uninitialised field reads as no orientation.
    /// </summary>
    NotSet,

    /// <summary> Горизонтальный. </summary>
    Horizontal,

    /// <summary> Вертикальный. </summary>
    Vertical
}
