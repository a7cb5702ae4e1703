namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// What the coordinates of the Component and Text interfaces are relative to.
    /// </summary>
    internal enum CoordType : uint
    {
        ATSPI_COORD_TYPE_SCREEN = 0,
        ATSPI_COORD_TYPE_WINDOW = 1,
        ATSPI_COORD_TYPE_PARENT = 2
    }
}
