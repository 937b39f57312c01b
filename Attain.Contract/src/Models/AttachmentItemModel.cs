/*
 * Describes an attachment in list form and, through AttachmentModel, in full form with the owning
 * item, size, data, MIME type and a download flag.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class AttachmentItemModel
    {
        public int Id { get; set; }
        public string InternalId { get; set; }
        public string Title { get; set; }
        public string Link { get; set; }
        /// <summary>
        /// SizeLabel is a string; the numeric size is the long Size on AttachmentModel.
        /// </summary>
        public string SizeLabel { get; set; }
        public bool Created { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public AttachmentType Type { get; set; }
    }

    public class AttachmentModel : AttachmentItemModel
    {
        public int ItemId { get; set; }
        public string ItemType { get; set; }
        public long Size { get; set; }
        public string Data { get; set; }
        public string MimeType { get; set; }
        public bool Downloadable { get; set; }
    }
}
