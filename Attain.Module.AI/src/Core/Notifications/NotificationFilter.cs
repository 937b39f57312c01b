using System;

namespace Attain.Module.AI.Core.Notifications
{
    /// <summary>
    /// Narrows a notification timeline by category, read state, achievement, and recency.
    /// Every field is optional; an unset field is ignored.
    /// </summary>
    /// <param name="Type">
    /// The event type, matched case-insensitively, or <c>null</c> for the all-notifications view.
    /// </param>
    /// <param name="Unread">Restrict to unread notifications.</param>
    /// <param name="Flagged">Restrict to flagged notifications.</param>
    /// <param name="AchievementId">Restrict to notifications about a single achievement.</param>
    /// <param name="Since">
    /// Restrict to notifications no older than this instant (UTC), e.g. <c>now - 30 days</c>.
    /// </param>
    public sealed record NotificationFilter(
        string Type = null,
        bool Unread = false,
        bool Flagged = false,
        int? AchievementId = null,
        DateTime? Since = null);
}
