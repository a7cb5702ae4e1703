/*
 * Contract for objects that take a two-dimensional vector through AddToPosition.
 */
namespace UI.Flowchart.Interfaces;
public interface INode
{
    void AddToPosition(System.Numerics.Vector2 value);
}
