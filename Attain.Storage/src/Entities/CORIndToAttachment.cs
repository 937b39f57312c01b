/*
 * Links a CORInd to a CORAttachment with a link type number, in the same shape as
 * CORAchToAttachment. The history override copies all three values into CORIndToAttachmentHistory.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORIndToAttachment: LinkWithHistory<CORIndToAttachmentHistory> {
		[ForeignKey("Ind")]
		public int IndId { get; set; }
		[ForeignKey("Attachment")]
		public int AttachmentId { get; set; }
		/// <summary>
		/// LinkTypeId carries no ForeignKey attribute or navigation property here, so it is stored
		/// as a plain integer.
		/// </summary>
		public int LinkTypeId { get; set; }
		//Defining-navigation-property
		public virtual CORInd Ind { get; set; }
		public virtual CORAttachment Attachment { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORIndToAttachmentHistory history) {
			history.IndId = IndId;
			history.AttachmentId = AttachmentId;
			history.LinkTypeId = LinkTypeId;
		}
	}
	//DATABASE HISTORY TABLE
	public class CORIndToAttachmentHistory: LinkHistory {
		public int IndId {get;set;}
		public int AttachmentId {get;set;}
		public int LinkTypeId {get;set;}
	}
}
