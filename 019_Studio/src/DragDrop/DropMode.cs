namespace Studio.DragDrop;

/// <summary>What a drop would do: nothing, move the steps, or copy them.</summary>
public enum DropMode
{
    None,
    Move,
    Copy,
}
