/*
 * Integer codes for the extra filters on achievement lists, plus one for the individual directory.
 */
namespace Attain.Contract
{
    /// <summary>
    /// Secondary filter references used to further narrow
    /// achievement list results.
    /// </summary>
    public static class SecondaryFilterId
    {
        /// <summary>
        /// Achievement filters run from 1 to 14, and the individual filter starts at 100. A code
        /// alone tells which list it belongs to only while achievement codes stay below 100.
        /// </summary>
        public static int AchNoFutureExpectedIndicators = 1;
        public static int AchOverdue = 2;
        public static int AchOverdueIndicators = 3;
        public static int AchPendingApprovals = 4;
        public static int AchNoEndDate = 5;
        public static int AchNoStartDate = 6;
        public static int AchPendingFirstTimeApproval = 7;
        public static int AchNoDeliverable = 8;
        public static int AchPendingConfirmations = 9;
        public static int AchNoAchLinkedAbove = 10;
        public static int AchNoAchLinkedBelow = 11;
        public static int AchNotifyNewAchUpdates = 12;
        public static int AchNotifyNewNoteCreates = 13;
        public static int AchNotifyRecentNoteUpdates = 14;

        /// <summary>
        /// "No Achievements" filter on the individual directory list.
        /// </summary>
        public static int IndNoActiveAchievements = 100;
    }
}
