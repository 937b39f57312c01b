/*
 * Flat Ind row with status and type columns joined in, plus account fields and manager fields that
 * include a ManagerCount.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Contract.Dtos
{
	public class SqlIndItemDto
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public int StatusId { get; set; }
		public string StatusColor { get; set; }
		public string StatusTitle { get; set; }
		public bool StatusOpen { get; set; }
		public int TypeId { get; set; }
		public string TypeTitle { get; set; }
		public bool? AccountActive { get; set; }
		public int? AccountId { get; set; }
		public int? ManagerId { get; set; }
		public string ManagerTitle { get; set; }
		/// <summary>
		/// NotMapped means Entity Framework neither fills nor saves this value. It stays null after
		/// loading, unlike the mapped AccountActive, unless it is assigned afterwards.
		/// </summary>
		[NotMapped]
		public bool? ManagerActive { get; set; }
		public int ManagerCount { get; set; }
		public DateTime ModifiedAt { get; set; }
	}
}
