/*
 * Describes one drawn edge of a network: its link kind and id, the two node ids it joins, optional
 * link type and role, titles, and drawing state (stubbed, points, style).
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models

{

    public class NetworkEdgeModel
    {
        public NetworkLinkKind LinkKind { get; set; }
        public int LinkId { get; set; }
        public int FromNodeId { get; set; }
        public int ToNodeId { get; set; }
        public int? LinkTypeId { get; set; }
        public int? RoleId { get; set; }
        public string? Title1 { get; set; } // Not available in DB
        public string? Title2 { get; set; } // Not available in DB
        public bool Stubbed { get; set; }
        public string? Points { get; set; }
        public string? Style { get; set; }
    }

}
