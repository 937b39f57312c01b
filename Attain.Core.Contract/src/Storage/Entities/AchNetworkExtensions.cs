/*
 * Converts network entities into contract models: the network itself, its nodes and its edges. The
 * item model and the full network model share the same fields, and the full one adds settings and
 * viewport. The node count is not read from the entity; the caller passes it in, and it defaults
 * to 0.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class AchNetworkExtensions
    {
        /// <summary>
        /// nodeCount is copied exactly as given; nothing here counts nodes, so a caller that omits
        /// it gets 0.
        /// </summary>
        public static NetworkItemModel ToItemModel(this AchNetwork network, int nodeCount = 0)
        {
            return new NetworkItemModel
            {
                Id = network.Id,
                Title = network.Title,
                Description = network.Description,
                WorkspaceId = network.WorkspaceId,
                Active = network.Active,
                NodeCount = nodeCount,
                CreatedAt = network.CreatedAt,
                CreatedBy = network.CreatedBy,
                ModifiedAt = network.ModifiedAt,
                ModifiedBy = network.ModifiedBy,
                Version = network.Version
            };
        }

        public static NetworkModel ToModel(this AchNetwork network, int nodeCount = 0)
        {
            return new NetworkModel
            {
                Id = network.Id,
                Title = network.Title,
                Description = network.Description,
                WorkspaceId = network.WorkspaceId,
                Active = network.Active,
                NodeCount = nodeCount,
                CreatedAt = network.CreatedAt,
                CreatedBy = network.CreatedBy,
                ModifiedAt = network.ModifiedAt,
                ModifiedBy = network.ModifiedBy,
                Version = network.Version,
                Settings = network.Settings,
                Viewport = network.Viewport
            };
        }

        /// <summary>
        /// The node type comes from which id is set, checked in order. An achievement id gives
        /// "ach" even if another id is also set. Otherwise an individual id gives "ind". Anything
        /// else gives "org", including a node with no ids at all.
        /// </summary>
        public static NetworkNodeModel ToModel(this AchNetworkNode node)
        {
            var nodeModel = new NetworkNodeModel {
                Id = node.Id,
                NetworkId = node.NetworkId,
                AchId = node.AchId,
                IndId = node.IndId,
                OrgId = node.OrgId,
                Type = node.AchId != null ? "ach" : (node.IndId != null ? "ind" : "org"),
                X = node.X,
                Y = node.Y,
                Style = node.Style,
                Version = node.Version
            };

            return nodeModel;
        }

        /// <summary>
        /// LinkKind is stored as an integer and cast to NetworkLinkKind; the model carries the
        /// network, link, stub flag, points and style.
        /// </summary>
        public static NetworkEdgeSetModel ToModel(this AchNetworkEdge edge)
        {
            return new NetworkEdgeSetModel
            {
                NetworkId = edge.NetworkId,
                LinkKind = (NetworkLinkKind)edge.LinkKind,
                LinkId = edge.LinkId,
                Stubbed = edge.Stubbed,
                Points = edge.Points,
                Style = edge.Style
            };
        }
    }
}
