/*
 * Carries a graph as nodes, adjacency strings and secondary edges given as string arrays.
 */
namespace Attain.Contract.Models;

public class GraphicalModel
{
    public GraphicalNodeModel[] nodes { get; set; }

    public string[] adjacencies { get; set; }

    public string[][] secondaryEdges { get; set; }
}
