/*
 * Returns the nodes and edges created by an add; both lists start empty.
 */
namespace Attain.Contract.Models;

public class NetworkNodesAddedModel
{
    public IList<NetworkNodeModel> Nodes { get; set; } = new List<NetworkNodeModel>();
    public IList<NetworkEdgeModel> Edges { get; set; } = new List<NetworkEdgeModel>();
}
