/*
 * Extends an individual row with tree placement: direct parent, level, and secured, filtered and
 * filtered-children flags.
 */
namespace Attain.Contract.Dtos
{
    public class SqlIndNestedItemDto : SqlIndItemDto
    {
        public int? DirectParentId { get; set; }
        /// <summary>
        /// Level is required here while the direct parent stays nullable.
        /// </summary>
        public int Level { get; set; }
        public bool Secured { get; set; }
        public bool Filtered { get; set; }
        /// <summary>
        /// True when the node is a parent that has at least one descendant that did not
        /// pass the applied facet filter. Set by the app layer after row retrieval.
        /// </summary>
        public bool HasAnyFilteredChildren { get; set; }
    }
}
