/*
 * Extends the Ach row with a Type tag and tree fields: a nullable Level, a parent id and a link
 * type id.
 */
namespace Attain.Contract.Dtos
{
	public class SqlAchGraphicalItemDto : SqlAchItemDto
	{
		public string Type { get; set; }
		public int? Level { get; set; }
		public bool Secured { get; set; }
		public bool Filtered { get; set; }
		public int? DirectParentId { get; set; }
		public int? LinkTypeId { get; set; }
	}
}
