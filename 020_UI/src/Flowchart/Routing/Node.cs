using System.Numerics;

namespace UI.Flowchart.Routing;

/// <summary>
/// A point of the routing graph with its outgoing edges.
/// </summary>
public sealed class Node
{
    public Node(Vector2 position)
    {
        Position = position;
    }

    public Vector2 Position { get; }

    public IList<Node> Outgoing { get; } = new List<Node>();
}
