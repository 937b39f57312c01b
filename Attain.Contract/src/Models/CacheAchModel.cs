/*
 * Extends the cached Ach summary with a next date, a forced level, security settings, link and
 * content lists, image data and a version.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class CacheAchModel: CacheAchItemModel
    {
        /// <summary>
        /// These added members are plain auto-properties, so setting them raises no PropertyChanged
        /// and does not mark IsModelChanged.
        /// </summary>
        public DateTime? NextDate { get; set; }
        public int ForcedLevel { get; set; }
        public SecuritySettingsModel Security { get; set; }
        /// <summary>
        /// Unlike AchItemModel, these lists have no initializers and stay null until assigned.
        /// </summary>
        public IList<DeliverableItemModel> Deliverables { get; set; }
        public IList<HyperlinkItemModel> Hyperlinks { get; set; }
        public IList<NoteItemModel> StickyNotes { get; set; }
        public IList<AchItemLinkedModel> AchLinks { get; set; }
        public IList<IndItemLinkedToAchModel> IndLinks { get; set; }
        public IList<AttachmentItemModel> Attachments { get; set; }
        public IList<IndicatorItemModel> Indicators { get; set; }
        public IList<ObjectItemModel> ExternalObjects { get; set; }
        public IList<HubSourceSectionModel> HubSources { get; set; }
        public IList<NotificationTileModel> Notifications { get; set; }
        public IList<SuggestionItemModel> Suggestions { get; set; }

        public string Image { get; set; }
        public string ImageMetadata { get; set; }
        public int Version { get; set; }
    }
}
