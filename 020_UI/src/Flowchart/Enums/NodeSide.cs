/*
 * Side of a node: one of four edges, NotSet, or Auto.
 */
namespace UI.Flowchart.Enums;

public enum NodeSide
{
    NotSet,

    Left,
    Top,
    Right,
    Bottom,

    Auto,
}
