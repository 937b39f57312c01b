/*
 * Maps notification kinds to lowercase hyphenated keys. The fields are static strings, not
 * constants, so they are compared by value at run time and can be reassigned.
 */
namespace Attain.Contract
{
    public static class NotificationConst
    {
        public static string PendingApprovals = "pending-approvals";
        public static string AchEndDatesOverdue = "ach-end-dates-overdue";
        public static string AchIndicatorsOverdue = "ach-indicators-overdue";
        public static string AchUpdated = "ach-updated";
        public static string AchCreated = "ach-created";
        public static string NoteAdded = "note-added";
        public static string NoteUpdated = "note-updated";
    }
}
