/*
 * Joins a note to an attachment by their two ids. OnCreateLinkHistory copies exactly these two ids
 * into the history row, and any link bookkeeping is left to the LinkWithHistory base.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class CORNoteToAttachment : LinkWithHistory<CORNoteToAttachmentHistory>
    {
        [ForeignKey("Note")]
        public int NoteId { get; set; }
        [ForeignKey("Attachment")]
        public int AttachmentId { get; set; }
        public virtual CORNote Note { get; set; }
        public virtual CORAttachment Attachment { get; set; }

        protected override void OnCreateLinkHistory(CORNoteToAttachmentHistory history)
        {
            history.NoteId = NoteId;
            history.AttachmentId = AttachmentId;
        }
    }

    public class CORNoteToAttachmentHistory : LinkHistory
    {
        public int NoteId { get; set; }
        public int AttachmentId { get; set; }
    }

}
