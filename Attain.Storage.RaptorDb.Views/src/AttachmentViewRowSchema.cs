/*
 * One row of the Attachment view (AttachmentView): the columns in the order that the view's
 * mapper emits them.
 */
using RaptorDB;

namespace Attain.Storage.RaptorDb.Views
{
    public class AttachmentViewRowSchema : RDBSchema
    {
        public string Title;
        public string Link;
        public long Size;
        public string MimeType;
        public string Content;
        public Guid Site;
    }
}
