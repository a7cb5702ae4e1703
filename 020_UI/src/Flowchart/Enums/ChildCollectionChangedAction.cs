/*
 * Says whether a child node was added or removed.
 */
namespace UI.Flowchart.Enums;
internal enum ChildCollectionChangedAction
{
    Added,
    Removed
}
