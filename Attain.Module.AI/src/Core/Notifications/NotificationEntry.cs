using System;
using Newtonsoft.Json.Linq;

namespace Attain.Module.AI.Core.Notifications
{
    /// <summary>
    /// One notification in its digest form. It is flattened from an
    /// <see cref="Attain.Contract.Models.NotificationTileModel"/>: a grouped notice (count &gt; 1) is
    /// expanded back into one entry per notification using the per-item reference it carries, and a
    /// computed "due" tile (pending approval, overdue) becomes an entry with no database id.
    /// </summary>
    /// <param name="NotificationId">The notification's id, or <c>null</c> for a computed "due" tile.</param>
    /// <param name="Type">
    /// Event type, lowercase and hyphenated — <c>ach-created</c>, <c>ach-updated</c>,
    /// <c>ach-end-dates-overdue</c>, <c>pending-approvals</c>, or any other type.
    /// Filtering and the per-category digest key off this, case-insensitively.
    /// </param>
    /// <param name="Computed">True for a computed "due" tile.</param>
    /// <param name="At">When it occurred (UTC). Drives ordering.</param>
    /// <param name="AchId">The achievement it is about, or <c>null</c> when it is not tied to one — a site-wide notice.</param>
    /// <param name="Data">The payload the event was raised with.</param>
    /// <param name="Read">Whether the owner has read it — <c>null</c> for a computed tile.</param>
    /// <param name="Flagged">Whether the owner has flagged it — <c>null</c> for a computed tile.</param>
    public sealed record NotificationEntry(int? NotificationId, string Type, bool Computed,
        DateTime At, int? AchId, JObject Data, bool? Read, bool? Flagged);
}
