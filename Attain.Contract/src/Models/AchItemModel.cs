/*
 * Extends CoreItemModel with a rating and lists of hyperlinks, notes, attachments, deliverables,
 * indicators, external objects, notifications, suggestions and range points.
 */
using System.Runtime.Serialization;

namespace Attain.Contract.Models;

/// <summary>
/// KnownType lets DataContract serialization accept the two linked subclasses wherever an
/// AchItemModel is declared.
/// </summary>
[KnownType(typeof(AchItemLinkedModel))]
[KnownType(typeof(AchItemLinkedToIndModel))]
public class AchItemModel : CoreItemModel
{

    public AchItemModel()
    {
    }

    /// <summary>
    /// Chains to the parameterless constructor, then passes the CoreItemModel to CopyProperties.
    /// The list properties already hold empty lists at that point.
    /// </summary>
    public AchItemModel(CoreItemModel baseObject) : this()
    {
        this.CopyProperties(baseObject);
    }

    public int? Rating { get; set; }
    /// <summary>
    /// Each list starts empty, so a new item can be enumerated without null checks.
    /// </summary>
    public IList<HyperlinkItemModel> Hyperlinks { get; set; } = new List<HyperlinkItemModel>();
    public IList<NoteItemModel> StickyNotes { get; set; } = new List<NoteItemModel>();
    public IList<AttachmentItemModel> Attachments { get; set; } = new List<AttachmentItemModel>();
    public IList<DeliverableItemModel> Deliverables { get; set; } = new List<DeliverableItemModel>();
    public IList<IndicatorItemModel> Indicators { get; set; } = new List<IndicatorItemModel>();
    public IList<ObjectItemModel> ExternalObjects { get; set; } = new List<ObjectItemModel>();
    public IList<NotificationTileModel> Notifications { get; set; } = new List<NotificationTileModel>();
    public IList<SuggestionItemModel> Suggestions { get; set; } = new List<SuggestionItemModel>();
    public IList<FilterRangePointModel> RangePoints { get; set; } = new List<FilterRangePointModel>();
}
