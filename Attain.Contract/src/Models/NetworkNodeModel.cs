/*
 * Describes one placed network node: its id, network id, the referenced achievement, individual or
 * organization, position, style, restriction flag, optional loaded item and version.
 */
namespace Attain.Contract.Models

{

    public class NetworkNodeModel
    {
        public int Id { get; set; }
        public int NetworkId { get; set; }
        public int? AchId { get; set; }
        public int? IndId { get; set; }
        public int? OrgId { get; set; }
        public string Type { get; set; } // "ach" "ind" "org"
        public double X { get; set; }
        public double Y { get; set; }
        public string? Style { get; set; }
        public bool Restricted { get; set; }
        public CoreItemModel? Item { get; set; }
        public int Version { get; set; }
    }

}
