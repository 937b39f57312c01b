/*
 * Describes one individual linked to another, with the link type and the side of the link.
 */
namespace Attain.Contract.Models.Ai
{
    public class IndLinkedIndividualItemModel
    {
        public int IndId { get; set; }
        // "Manager"/"Peer" from the lookup entry's title; Side is from the subordinate's perspective: "Supervisor"/"Peer"
        public string LinkType { get; set; }
        public string Side { get; set; } = string.Empty;
    }
}
