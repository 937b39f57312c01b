/*
 * Extends a note with one optional attachment.
 */
namespace Attain.Contract.Models

{

    public class NoteWithAttachmentModel : NoteModel
    {
        public AttachmentModel? Attachment { get; set; }
    }

}
