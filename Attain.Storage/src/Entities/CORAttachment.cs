/*
 * Stores an attachment's title, link, byte size, MIME type, a Guid data reference and an
 * AttachmentType. OnCreateHistory copies each of these into CORAttachmentHistory but not Id.
 * GetRecordId exposes the key, and the history type's SetRecordId stores it.
 */
using Attain.Storage.Contract;
using Attain.Contract.Enums;

namespace Attain.Storage.Entities {
	public class CORAttachment : VersionableWithHistory<CORAttachmentHistory> {
		public override int Id { get; set; }
		public string Title { get; set; }
		public string Link { get; set; }
		/// <summary>
		/// Size is a long, so values beyond the int range fit without overflow.
		/// </summary>
		public long Size { get; set; }
		public string MimeType { get; set; }
		public Guid DataRef { get; set; }
		public AttachmentType TypeRef { get; set; }

		public override int GetRecordId() => Id;

		//history
		protected override void OnCreateHistory(CORAttachmentHistory history) {
			history.Title = Title;
			history.Link = Link;
			history.Size = Size;
			history.MimeType = MimeType;
			history.DataRef = DataRef;
			history.TypeRef = TypeRef;
		}
	}

	//DATABASE HISTORY TABLE
	public class CORAttachmentHistory : History {
		public int Id { get; set; }
		public string Title { get; set; }
		public string Link { get; set; }
		public long Size { get; set; }
		public string MimeType { get; set; }
		public Guid DataRef { get; set; }
		public AttachmentType TypeRef { get; set; }

		public override void SetRecordId(int id) => Id = id;
	}
}
