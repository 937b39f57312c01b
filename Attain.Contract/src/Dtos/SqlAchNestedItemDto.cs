/*
 * Adds tree placement to the Ach row: a parent id, a non-null Level, Secured and Filtered flags,
 * and a filtered-children flag plus LinkedAboveCount.
 */
namespace Attain.Contract.Dtos
{
	public class SqlAchNestedItemDto : SqlAchItemDto
	{
		public int? DirectParentId { get; set; }

		public int Level { get; set; }

		public bool Secured { get; set; }

		public bool Filtered { get; set; }

		public bool HasAnyFilteredChildren { get; set; }

		public int LinkedAboveCount { get; set; }

	}
}
