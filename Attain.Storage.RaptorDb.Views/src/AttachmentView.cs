/*
 * Registers a RaptorDB view that turns each Attachment document into one AttachmentViewRowSchema
 * row, indexed in the background.
 */
using RaptorDB;


namespace Attain.Storage.RaptorDb.Views
{
    [RegisterView]
    public class AttachmentView : View<Attachment>
    {
        public AttachmentView()
        {
            Name = "Attachment";
            Description = "Attain 6 Attachments View";
            isPrimaryList = true;
            isActive = true;
            BackgroundIndexing = true;
            // Raising this version makes RaptorDB rebuild the view's index.
            Version = 1;
            Schema = typeof(AttachmentViewRowSchema);
            NoIndexingColumns = new System.Collections.Generic.List<string> { "Content" };
            FullTextColumns = new System.Collections.Generic.List<string> { "Title", "Link", "MimeType" };
            Mapper = (api, docid, doc) =>
            {
                // Values are matched to the schema's columns by position, so this order must
                // follow the schema.
                api.Emit(docid, doc.Title, doc.Link, doc.Size, doc.MimeType, doc.Content, doc.Site);
            };
        }
    }
}
