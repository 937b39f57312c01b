/*
 * Cached snapshot of an individual that adds to CacheIndItemModel its name parts, a short title
 * and security settings. It also carries attachments, hyperlinks, sticky notes, notifications,
 * links to achievements and individuals, an image with its metadata, and a version number.
 */
using Attain.Contract.Models;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class CacheIndModel : CacheIndItemModel
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string PreferredName { get; set; }
        public string ShortTitle { get; set; }
        /// <summary>
        /// None of these reference members has an initializer, so Security and every list stay null
        /// until a caller assigns them.
        /// </summary>
        public SecuritySettingsModel Security { get; set; }
        public IList<AttachmentItemModel> Attachments { get; set; }
        public IList<HyperlinkItemModel> Hyperlinks { get; set; }
        public IList<NoteItemModel> StickyNotes { get; set; }
        public IList<NotificationTileModel> Notifications { get; set; }
        public IList<AchItemLinkedModel> AchLinks { get; set; }
        public IList<IndItemLinkedModel> IndLinks { get; set; }
        public string Image { get; set; }
        public string ImageMetadata { get; set; }
        public int Version { get; set; }
    }
}
