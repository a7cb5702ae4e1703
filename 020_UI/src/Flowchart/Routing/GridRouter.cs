/*
 * Routes an orthogonal path. It lays a grid of CellSize cells over the two points' bounding box,
 * widened by AreaMargin on every side. Cells whose centre lies in an obstacle are blocked, and A*
 * runs from the start's cell to the end's cell. Each search state carries the direction it was
 * entered with, so a change of direction costs TurnPenalty more. The winning cells are reduced to
 * corners and returned as Nodes linked through Outgoing.
 */
using System.Numerics;
using UI.Flowchart.Models;

namespace UI.Flowchart.Routing;

/// <summary>
/// Finds an orthogonal path between two points around rectangular obstacles, with A* over a
/// square grid. Turns cost extra, so the path has few bends.
/// </summary>
internal static class GridRouter
{
    internal const float CellSize = 20;
    private const float AreaMargin = 200;
    private const float TurnPenalty = 3;
    private const int MaxCells = 40000;

    private static readonly (int X, int Y)[] Directions = [(1, 0), (-1, 0), (0, 1), (0, -1)];

    /// <summary>
    /// The corners of the path from <paramref name="start"/> to <paramref name="end"/>, both
    /// included; null when the obstacles leave no way, or the area is too large to search.
    /// </summary>
    internal static IReadOnlyList<Node>? FindPath(Vector2 start, Vector2 end, IReadOnlyCollection<RectangleBounds> obstacles)
    {
        float left = MathF.Min(start.X, end.X) - AreaMargin;
        float top = MathF.Min(start.Y, end.Y) - AreaMargin;
        // For example, start (0,0) and end (100,40) give left = top = -200, columns =
        // ceil(500/20)+1 = 26 and rows = ceil(440/20)+1 = 23.
        int columns = (int)MathF.Ceiling((MathF.Max(start.X, end.X) + AreaMargin - left) / CellSize) + 1;
        int rows = (int)MathF.Ceiling((MathF.Max(start.Y, end.Y) + AreaMargin - top) / CellSize) + 1;
        // The long product avoids int overflow. 40000 cells is, for example, 200 by 200 cells,
        // about 4000 units square.
        if ((long)columns * rows > MaxCells)
            return null;

        // Cell (x, y) means the grid point at left + x·CellSize, and CellOf rounds a point to the
        // nearest such point.
        Vector2 CellCenter(int x, int y) => new(left + (x * CellSize), top + (y * CellSize));
        (int X, int Y) CellOf(Vector2 p) => ((int)MathF.Round((p.X - left) / CellSize), (int)MathF.Round((p.Y - top) / CellSize));

        var blocked = new bool[columns, rows];
        foreach (var o in obstacles)
        {
            // Scans from the obstacle's first cell and stops once a centre passes its right or
            // bottom edge. Only cells whose centre o.Contains accepts are blocked, so an obstacle
            // smaller than a cell may block none.
            for (int x = Math.Max(0, (int)MathF.Floor((o.Left - left) / CellSize)); x < columns && CellCenter(x, 0).X <= o.Right; x++)
                for (int y = Math.Max(0, (int)MathF.Floor((o.Top - top) / CellSize)); y < rows && CellCenter(0, y).Y <= o.Bottom; y++)
                    if (o.Contains(CellCenter(x, y)))
                        blocked[x, y] = true;
        }

        var from = CellOf(start);
        var to = CellOf(end);
        // Unblocked even inside an obstacle, so a start or end that lies within one can still be
        // left or reached.
        blocked[from.X, from.Y] = false;
        blocked[to.X, to.Y] = false;

        // State = cell and the direction it was entered from (4 = none), so turns can be priced.
        var cost = new Dictionary<(int, int, int), float>();
        var previous = new Dictionary<(int, int, int), (int, int, int)>();
        var open = new PriorityQueue<(int X, int Y, int D), float>();
        // Direction 4 marks the start, which has no entering direction, so the first step never
        // pays a turn.
        var first = (from.X, from.Y, 4);
        cost[first] = 0;
        open.Enqueue(first, Heuristic(from, to));
        (int X, int Y, int D)? reached = null;
        while (open.TryDequeue(out var current, out _))
        {
            // Matched by cell alone: the goal counts as reached from any direction.
            if (current.X == to.X && current.Y == to.Y)
            {
                reached = current;
                break;
            }

            float currentCost = cost[current];
            for (int d = 0; d < Directions.Length; d++)
            {
                int nx = current.X + Directions[d].X, ny = current.Y + Directions[d].Y;
                if (nx < 0 || ny < 0 || nx >= columns || ny >= rows || blocked[nx, ny])
                    continue;

                // A step costs 1. Entered going right (d=0), stepping down (d=2) costs 1+3 = 4,
                // and a reversal also counts as a turn.
                float nextCost = currentCost + 1 + (current.D != 4 && current.D != d ? TurnPenalty : 0);
                var next = (nx, ny, d);
                // Skips states already reached as cheaply. There is no closed set, so an outdated
                // queue entry is simply expanded again.
                if (cost.TryGetValue(next, out var known) && known <= nextCost)
                    continue;

                cost[next] = nextCost;
                previous[next] = current;
                open.Enqueue(next, nextCost + Heuristic((nx, ny), to));
            }
        }

        if (reached is null)
            return null;

        var cells = new List<(int X, int Y, int D)>();
        // The start state alone has no previous entry, so the walk back stops there.
        for (var state = reached.Value; ; state = previous[state])
        {
            cells.Add(state);
            if (!previous.ContainsKey(state))
                break;
        }

        cells.Reverse();
        var corners = new List<Node> { new(start) };
        // Cell i is a corner when the next cell is entered in another direction. The first and
        // last cells are skipped because start and end are added at their exact positions instead.
        for (int i = 1; i < cells.Count - 1; i++)
        {
            if (cells[i].D != cells[i + 1].D)
                corners.Add(new Node(CellCenter(cells[i].X, cells[i].Y)));
        }

        corners.Add(new Node(end));
        for (int i = 0; i < corners.Count - 1; i++)
            corners[i].Outgoing.Add(corners[i + 1]);

        return corners;
    }

    /// <summary>
    /// Manhattan distance in cells never exceeds the real cost, since every step costs at least 1.
    /// So the first time the goal is dequeued, its path is the cheapest.
    /// </summary>
    private static float Heuristic((int X, int Y) a, (int X, int Y) b) => Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
}
