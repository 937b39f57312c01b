/*
 * Adds settings and viewport strings to a network item, along with its node and edge lists, both
 * starting empty.
 */
namespace Attain.Contract.Models

{

    public class NetworkModel : NetworkItemModel
    {
        public string? Settings { get; set; }
        public string? Viewport { get; set; }
        public IList<NetworkNodeModel> Nodes { get; set; } = new List<NetworkNodeModel>();
        public IList<NetworkEdgeModel> Edges { get; set; } = new List<NetworkEdgeModel>();
    }

}
