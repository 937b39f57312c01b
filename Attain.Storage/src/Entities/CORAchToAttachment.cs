/*
 * Links a CORAch to a CORAttachment with a link type number. The history override copies all three
 * values into CORAchToAttachmentHistory.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAchToAttachment: LinkWithHistory<CORAchToAttachmentHistory> {
		[ForeignKey("Ach")]
		public int AchId { get; set; }
		[ForeignKey("Attachment")]
		public int AttachmentId { get; set; }
		/// <summary>
		/// LinkTypeId carries no ForeignKey attribute or navigation property here, so it is stored
		/// as a plain integer.
		/// </summary>
		public int LinkTypeId { get; set; }
		//Defining-navigation-property
		public virtual CORAch Ach { get; set; }
		public virtual CORAttachment Attachment { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORAchToAttachmentHistory history) {
			history.AchId = AchId;
			history.AttachmentId = AttachmentId;
			history.LinkTypeId = LinkTypeId;
		}
	}

	public class CORAchToAttachmentHistory: LinkHistory {
		public int AchId {get;set;}
		public int AttachmentId {get;set;}
		public int LinkTypeId {get;set;}
	}
}
