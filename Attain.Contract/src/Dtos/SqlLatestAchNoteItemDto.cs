/*
 * Puts one note's columns (id, title, description, modification time, modifying user id and an
 * optional proxy id) side by side with Ach item columns. Each row therefore pairs a note with an
 * item's status, type and owner.
 */
using System;

namespace Attain.Contract.Dtos
{
	public class SqlLatestAchNoteItemDto
	{
		public int NoteId { get; set; }
		public string NoteTitle { get; set; }
		public string NoteDescription { get; set; }
		public DateTime NoteModifiedAt { get; set; }
		public int NoteModifiedBy { get; set; }
		public int? NoteProxyId { get; set; }
		/// <summary>
		/// Id is the item's id, distinct from NoteId. ModifiedAt is likewise a different timestamp
		/// from NoteModifiedAt.
		/// </summary>
		public int Id { get; set; }
		public string Title { get; set; }
		public int StatusId { get; set; }
		public string StatusColor { get; set; }
		public string StatusTitle { get; set; }
		public bool StatusOpen { get; set; }
		public int TypeId { get; set; }
		public string TypeTitle { get; set; }
		public DateTime ModifiedAt { get; set; }
		public int? OwnerId { get; set; }
		public string OwnerTitle { get; set; }
		public string OwnerLastName { get; set; }
		public bool? OwnerActive { get; set; }
		public string OwnerStatusColor { get; set; }
	}
}
