namespace Studio.DragDrop;

/// <summary>
/// Where a drop lands against its target step: above or below it, and, for a container that
/// takes it, also inside it.
/// </summary>
[Flags]
public enum DropPosition
{
    Up = 1,
    Down = 2,
    Inside = 4,
}
