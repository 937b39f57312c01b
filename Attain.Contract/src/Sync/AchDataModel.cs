/*
 * Carries one achievement and everything attached to it for sync. It adds hyperlinks, notes,
 * attachments, deliverables, indicators, hub sources, notifications and suggestions to the id,
 * security and link lists it inherits. Every attached item travels inside a SyncItemModel wrapper
 * rather than as a bare model.
 */
using Attain.Contract.Models;
using System.Collections.Generic;

namespace Attain.Contract.Sync
{
    public class AchDataModel : CoreItemDataModel
    {
        public IList<SyncItemModel<HyperlinkItemModel>> Hyperlinks { get; set; }
        public IList<SyncItemModel<NoteItemModel>> StickyNotes { get; set; }
        public IList<SyncItemModel<AttachmentItemModel>> Attachments { get; set; }
        public IList<SyncItemModel<DeliverableItemModel>> Deliverables { get; set; }
        public IList<SyncItemModel<IndicatorItemModel>> Indicators { get; set; }
        public IList<SyncItemModel<HubSourceSectionModel>> HubSources { get; set; } //v.6 (Only for generate new device token)

        /// <summary>
        /// This is the only list that uses the two-argument SyncItemModel form, here with int? as
        /// the second type.
        /// </summary>
        public IList<SyncItemModel<NotificationTileModel, int?>> Notifications { get; set; }

        public IList<SyncItemModel<SuggestionItemModel>> Suggestions { get; set; } //V6 suggested actions

        public string Image { get; set; } //v.6 (Only for reload achievement data)
        public string ImageMetadata { get; set; } //v.6 (Only for reload achievement data)

        /// <summary>
        /// Starts every list empty, so callers can add to or iterate them without null checks.
        /// Image and ImageMetadata are not set here and stay null until assigned.
        /// </summary>
        public AchDataModel()
        {
            Hyperlinks = new List<SyncItemModel<HyperlinkItemModel>>();
            StickyNotes = new List<SyncItemModel<NoteItemModel>>();
            Attachments = new List<SyncItemModel<AttachmentItemModel>>();
            Deliverables = new List<SyncItemModel<DeliverableItemModel>>();
            Indicators = new List<SyncItemModel<IndicatorItemModel>>();
            HubSources = new List<SyncItemModel<HubSourceSectionModel>>();
            Notifications = new List<SyncItemModel<NotificationTileModel, int?>>();
            Suggestions = new List<SyncItemModel<SuggestionItemModel>>();
        }
    }
}
