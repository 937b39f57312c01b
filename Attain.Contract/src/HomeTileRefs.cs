/*
 * Assigns fixed integer ids to home dashboard tiles, to the categories that group them and to the
 * sections they sit in. Each class is a flat table of public static fields with no methods, so
 * callers read a field wherever a tile, category or section must be named by number. The three id
 * spaces are separate, so one number means different things in different classes: 4 is a warning
 * tile in HomeTileRefs but a category in HomeCategoryRefs.
 */
namespace Attain.Contract
{
    /// <summary>
    /// Tile ids run from 1 to 44 with no gaps or repeats. The fields are static and not const, so
    /// they cannot serve as switch case labels or attribute arguments, and code that assigns one
    /// changes that id for every reader in the process.
    /// </summary>
    public static class HomeTileRefs
    {
        /// <summary>
        /// The blank-line groups follow each tile's scope: the user's own items, then actions and
        /// layouts (8 to 11), the manager (12 to 16), direct reports, all reports and the fiscal
        /// year. Ids from 34 on extend those same scopes.
        /// </summary>
        public static int YourOverdueAchievements = 1;
        public static int YourCriticalAchievements = 2;
        public static int YourOverdueIndicators = 3;
        public static int YourWarningAchievements = 4;
        public static int YourOpenAchievements = 5;
        public static int YourClosedAchievementsThisFY = 6;
        public static int YourActiveSupportRequests = 7;

        public static int CreateNewAchievement = 8;
        public static int NewSupportRequest = 9;
        public static int ListLayout = 10;
        public static int PreviewLayout = 11;

        public static int YourManagerOverdueAchievements = 12;
        public static int YourManagerCriticalAchievements = 13;
        public static int YourManagerWarningAchievements = 14;
        public static int YourManagerOpenAchievements = 15;
        public static int YourManagerClosedAchievementsThisFY = 16;

        public static int YourDirectReportsPendingApproval = 17;
        public static int YourDirectReportsOverdueAchievements = 18;
        public static int YourDirectReportsCritical = 19;
        public static int YourDirectReportsOverdueIndicators = 20;
        public static int YourDirectReportsWarning = 21;
        public static int YourDirectReportsOpenAchievements = 22;
        public static int YourDirectReportsClosedThisFY = 23;

        public static int AllYourReportsCritical = 24;
        public static int AllYourReportsWarning = 25;
        public static int AllYourReportsOpenAchievements = 26;
        public static int AllYourReportsClosedThisFY = 27;
        public static int AllYourReportsAllAchThisFY = 28;

        public static int AllThisFiscalYearCritical = 29;
        public static int AllThisFiscalYearWarning = 30;
        public static int AllThisFiscalYearOpenAchievements = 31;
        public static int AllThisFiscalYearClosedAchievements = 32;
        public static int AllThisFiscalYear = 33;

        public static int YourDirectReportsNoOpenAchievements = 34;
        public static int AllYourReportsOverdueAchievements = 35;
        public static int AllYourReportsOverdueIndicators = 36;

        public static int YourAchievementsNoDeliverable = 37;
        public static int YourAchievementsNoFutureIndicators = 38;
        public static int YourDirectReportsAchievementsNoDeliverable = 39;
        public static int YourDirectReportsAchievementsNoFutureIndicators = 40;
        public static int AllYourReportsAchievementsNoDeliverable = 41;
        public static int AllYourReportsAchievementsNoFutureIndicators = 42;

        public static int YourActiveDirectReports = 43;
        public static int YourActiveReports = 44;
    }

    public static class HomeCategoryRefs
    {
        public static int You = 1;
        public static int YourManager = 2;
        public static int YourDirectReports = 3;
        public static int AllYourReports = 4;
    }

    public static class HomeSectionRefs
    {
        public static int YouAndYourManager = 1;
        public static int YourReports = 2;
        public static int YourOneDegreeUpdates = 3;
        public static int YourTwoDegreeUpdates = 4;

        public static int AllThisFiscalYear = 4;
    }
}
