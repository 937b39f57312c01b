/*
 * An attachment's file as a document of the document store (RaptorDB): its content (base64) with
 * the title, link, MIME type and size of the attachment and the site that stored it.
 */
namespace Attain.Storage.RaptorDb.Views
{
    public class Attachment
    {
        /// <summary>Id of the document (the DataRef of the attachment row).</summary>
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Link { get; set; }

        public long Size { get; set; }

        public string MimeType { get; set; }

        /// <summary>The file, base64-encoded.</summary>
        public string Content { get; set; }

        /// <summary>The site (AttainSettings.SiteGuid) that stored the document.</summary>
        public Guid Site { get; set; }
    }
}
