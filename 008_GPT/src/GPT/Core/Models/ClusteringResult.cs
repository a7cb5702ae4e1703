/*
 * Init-only holder for integer groups and selected column names, both empty by default.
 */
namespace GPT.Core.Models;

public sealed class ClusteringResult
{
    public int[][] Clusters { get; init; } = [];
    public List<string> SelectedColumns { get; init; } = [];
}
