/*
 * Numeric identifiers for the home dashboard: tiles, the audience categories they belong to, and
 * the sections that group them. Tile names carry an audience prefix, You, YourManager,
 * YourDirectReports or AllYourReports, matching the four category codes. Nothing here links a tile
 * to its category.
 */
namespace Attain.Contract
{
    /// <summary>
    /// Codes run from 1 to 44 without gaps or repeats. They are static fields, not constants, so
    /// they are read at run time and cannot serve as switch case labels or attribute arguments.
    /// </summary>
    public static class HomeTileRefs
    {
        /// <summary>
        /// Codes 1 to 9 cover the user's own work and actions, and 10 and 11 open layouts. Then 12
        /// to 16 cover the manager, 17 to 23 direct reports, 24 to 28 all reports and 29 to 33 the
        /// whole fiscal year. From 34 on, codes add further variants for the same audiences.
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

    /// <summary>
    /// Four audiences, from the user alone up to every report beneath them.
    /// </summary>
    public static class HomeCategoryRefs
    {
        public static int You = 1;
        public static int YourManager = 2;
        public static int YourDirectReports = 3;
        public static int AllYourReports = 4;
    }

    /// <summary>
    /// Section codes are numbered apart from tiles and categories, so the same number means
    /// different things in each class.
    /// </summary>
    public static class HomeSectionRefs
    {
        public static int YouAndYourManager = 1;
        public static int YourReports = 2;
        public static int YourOneDegreeUpdates = 3;
        public static int YourTwoDegreeUpdates = 4;
        public static int AllThisFiscalYear = 4;
    }
}
