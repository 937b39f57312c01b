/*
 * Keys naming the notification kinds, each a short hyphenated string. They cover pending
 * approvals, overdue end dates and indicators, and achievement and note changes.
 */
namespace Attain.Contract
{
    /// <summary>
    /// These are static string fields rather than constants, so they cannot be switch case labels
    /// and must be compared by string equality. AchUpdated is documented to cover creation as well,
    /// overlapping AchCreated.
    /// </summary>
    public static class NotificationConst
    {
        /// <summary>
        /// whenever an update is pending for approval.
        /// </summary>
        public static string PendingApprovals = "pending-approvals";

        /// <summary>
        /// If the achievement's endDate is before today.
        /// </summary>
        public static string AchEndDatesOverdue = "ach-end-dates-overdue";

        /// <summary>
        /// when a new or revised indicator has expectedValue &lt; today.
        /// </summary>
        public static string AchIndicatorsOverdue = "ach-indicators-overdue";

        /// <summary>
        /// When an achievement is created or updated.
        /// </summary>
        public static string AchUpdated = "ach-updated";

        /// <summary>
        /// When an achievement is created.
        /// </summary>
        public static string AchCreated = "ach-created";

        /// <summary>
        /// When a new note is added.
        /// </summary>
        public static string NoteAdded = "note-added";

        /// <summary>
        /// When a note is updated.
        /// </summary>
        public static string NoteUpdated = "note-updated";
    }
}
