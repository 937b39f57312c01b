/*
 * Describes attachments and a page of them. Each item holds an id, type, source, file details, a
 * link and upload info, and the page wraps the items with a total and an enabled flag.
 */
namespace Attain.Contract.Models.Ai
{
    public class AttachmentInfoItemModel
    {
        public int Id { get; set; }
        public string Type { get; set; } = string.Empty;
        public string Source { get; set; } = string.Empty;
        public string Title { get; set; }
        public string FileType { get; set; }
        /// <summary>
        /// Nullable, so an unknown size stays distinct from zero bytes.
        /// </summary>
        public long? SizeBytes { get; set; }
        public string Url { get; set; }
        public string UploadedBy { get; set; }
        public DateTime UploadedAt { get; set; }
    }

    public class AttachmentsPageResultModel
    {
        public bool Enabled { get; set; }
        public int Total { get; set; }
        /// <summary>
        /// Defaults to an empty array, so a page built without items still enumerates as empty
        /// rather than null.
        /// </summary>
        public IReadOnlyList<AttachmentInfoItemModel> Items { get; set; } = Array.Empty<AttachmentInfoItemModel>();
    }
}
