/*
 * Extends an achievement row with graph placement: node type, level, direct parent and the link
 * type of that edge, plus secured and filtered flags.
 */
namespace Attain.Contract.Dtos
{
    public class SqlAchGraphicalItemDto : SqlAchItemDto
    {
        public string? Type { get; set; }
        public int? Level { get; set; }
        public int? DirectParentId { get; set; }
        /// <summary>ParentChild.LinkTypeId for the edge from <see cref="DirectParentId"/> to this node — from the owner's perspective; 0 for roots and closure-only rows.</summary>
        public int? LinkTypeId { get; set; } = null;
        public bool Secured { get; set; }
        public bool Filtered { get; set; }
    }
}
