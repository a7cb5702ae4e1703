/*
 * Kind of node change: a property change or a bounds change.
 */
namespace UI.Flowchart.Enums;
internal enum NodeAction
{
    PropertyChanged,
    BoundsChanged
}
