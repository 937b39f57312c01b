/*
 * Self-contained Ind row for a graphical view. Unlike SqlAchGraphicalItemDto it inherits nothing,
 * so it repeats a subset of item columns (title, end date, completion, priority, status, owner).
 * Beside these it has a Type tag and the tree fields Level, parent id, Secured and Filtered.
 */
using System;

namespace Attain.Contract.Dtos
{
	public class SqlIndGraphicalItemDto
	{
		public string Type { get; set; }
		public int Id { get; set; }
		public int? DirectParentId { get; set; }
		public int? Level { get; set; }
		public bool Secured { get; set; }
		public bool Filtered { get; set; }
		public string Title { get; set; }
		public DateTime? EndDate { get; set; }
		public int? Complete { get; set; }
		public int? Priority { get; set; }
		public int StatusId { get; set; }
		public string StatusColor { get; set; }
		public string StatusTitle { get; set; }
		public bool StatusOpen { get; set; }
		public int? OwnerId { get; set; }
		public string OwnerTitle { get; set; }
		public bool? OwnerActive { get; set; }
	}
}
