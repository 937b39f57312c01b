/*
 * Numbers the secondary filters that narrow lists of achievements and indicators.
 */
namespace Attain.Contract
{
    public static class SecondaryFilterId
    {
        /// <summary>
        /// Achievement filters take 1 to 14, and the indicator filter starts at 100. The ranges do
        /// not overlap, so an id alone tells which group a filter belongs to.
        /// </summary>
        public static int AchNoFutureExpectedIndicators = 1;
        public static int AchOverdue = 2;
        public static int AchOverdueIndicators = 3;
        public static int AchPendingApprovals = 4;
        public static int AchNoEndDate = 5;
        public static int AchNoStartDate = 6;
        public static int AchPendingFirstTimeApproval = 7; //V.6
        public static int AchNoDeliverable = 8; //V.6
        public static int AchPendingConfirmations = 9;
        public static int AchNoAchLinkedAbove = 10;
        public static int AchNoAchLinkedBelow = 11;
        public static int AchNotifyNewAchUpdates = 12;
        public static int AchNotifyNewNoteCreates = 13;
        public static int AchNotifyRecentNoteUpdates = 14;

        public static int IndNoActiveAchievements = 100;
    }
}
