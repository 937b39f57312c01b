/*
 * Describes one notification tile: read, dismissed and flagged state, raw data, an optional
 * achievement, an action and when it happened.
 */
namespace Attain.Contract.Models;

public class NotificationTileModel
{
    public int? Id { get; set; }
    public string? InternalRef { get; set; }
    public bool Read { get; set; }
    public bool Dismissed { get; set; }
    public bool Flagged { get; set; }
    public string? Data { get; set; }
    public int? AchId { get; set; }
    public DateTime OccurredAt { get; set; }
    public NotificationActionTileModel? Action { get; set; }
    public bool Grouped { get; set; }
    /// <summary>
    /// Holds child tiles of this same type, so tiles can nest; Grouped is a separate flag.
    /// </summary>
    public ICollection<NotificationTileModel>? Items { get; set; }
}
