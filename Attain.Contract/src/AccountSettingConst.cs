namespace Attain.Contract
{
    /// <summary>
    /// Use this to reference known views of AttainResponse result containing account settings dynamic object.
    /// </summary>
    public class AccountSettingConst
    {
        /// <summary>
        /// (default-ach-favorite) Get or set the default Achievement Favorite name.
        /// </summary>
        public const string DefaultAchFavorite = "general*default-ach-favorite";

        /// <summary>
        /// (layout-mode) Get or set the last selected nested layout mode per account.
        /// </summary>
        public const string NestedLayoutMode = "nested*layout-mode";

        /// <summary>
        /// (l1-items) View only Level 1 items and hide their decendents.
        /// </summary>
        public const string NestedLayoutModeL1 = "nested*l1-items";

        /// <summary>
        /// (l1-items-no-forced) View only Level 1 items and hide their decendents but don't force the ach tree redraw.
        /// </summary>
        public const string NestedLayoutModeL1NoForced = "nested*l1-items-no-forced";

        /// <summary>
        /// (layout-mode) Get or set the last selected raptor graph layout mode per account.
        /// </summary>
        public const string RgraphLayoutMode = "rgraph*layout-mode";

        /// <summary>
        /// (show-deleted-ach) Show or hide deleted achievements.
        /// </summary>
        public const string ShowDeletedAchievements = "general*show-deleted-ach";

        /// <summary>
        /// (peer-view-access) Get or set the user viewing preferences for viewing peers' achievements, 'Modified by the user's access to other accounts'="modified-by-user-access", 'Use the organization's user settings defaults'="use-org-settings", 'All accounts exlcuding those selected'="excludes", 'Only account selected'="includes".
        /// </summary>
        public const string SecurityPeerViewAccess = "security*peer-view-access";

        /// <summary>
        /// (peer-view-access-includes) Get or set the the accounts that can be concurrently seen in the achievements list.
        /// </summary>
        public const string SecurityPeerViewAccessIncludes = "security*peer-view-access-includes";

        /// <summary>
        /// (peer-view-access-excludes) Get or set the accounts that cannot be concurrently seen in the achievements list.
        /// </summary>
        public const string SecurityPeerViewAccessExcludes = "security*peer-view-access-excludes";

        /// <summary>
        /// (template) Weekly email template setting.
        /// </summary>
        public const string WeeklyEmailTemplate = "weekly-email*template";

        /// <summary>
        /// (customer-data-sync-mode) Get or set the customer data sync mode 'Aggregated changes',"aggregate"', 'Per record event notifications'="event"', 'Disabled data synchronization'="off".
        /// </summary>
        public const string SyncCustomerDataSyncMode = "sync*customer-data-sync-mode";

        /// <summary>
        /// (customer-data-sync-range) Get or set the last customer data sync range 'for the last 0 hours'="0"', 'for the last 1 hours'="1"', 'for the last 2 hours'="2"', 'for the last 24 hours'="24"', 'for the last 48 hours'="48"'.
        /// </summary>
        public const string SyncCustomerDataSyncRange = "sync*customer-data-sync-range";

        /// <summary>
        /// (Achievements) Get or set the Achievements page defaults.
        /// </summary>
        public const string Achievements = "Achievements";

        /// <summary>
        /// (approve-popup) Use 'approve' checkbox with popup panel and 'Finish' form or no popup panel with just 'Finish' form for approving achievement.
        /// </summary>
        public const string UseApprovePopup = "general*approve-popup";

        /// <summary>
        /// (show-inactive-ind) Show individuals who are marked inactive on organizational pages (like Users page).
        /// </summary>
        public const string ShowInactiveInd = "general*show-inactive-ind";

        /// <summary>
        /// (description-under-title) Flag to show description under title rather than being a separate section in Achievement detail page
        /// </summary>
        public const string ShowDescriptionUnderTitleInDetail = "achdetail*description-under-title";

        /// <summary>
        /// New user interface flag.
        /// </summary>
        public const string NewUI = "general*new-ui";

        /// <summary>
        /// Release Mode.
        /// </summary>
        public const string ReleaseMode = "general*release-mode";

        /// <summary>
        /// UX Animations.
        /// </summary>
        public const string UXAnimations = "general*ux-animations";

        /// <summary>Controls whether empty optional detail sections (Diagram, Related, Associations, Responded) are expanded on first load.</summary>
        public const string ExpandDetailEmptySections = "detail*expand-empty-sections";

        /// <summary>(Default list display mode) Use 'list' mode display for your favorites (Default, Middle East, ...).</summary>
        public const string AchFavoritesListLayoutDefault = "ach*fav-default-list";

        /// <summary>(Default preview display mode) Use 'preview' mode display for your favorites (Default, Middle East, ...).</summary>
        public const string AchFavoritesPreviewLayoutDefault = "ach*fav-default-preview";

        /// <summary>(Default network layout graph mode) Use 'netowrk' mode display for your favorites (Default, Middle East, ...).</summary>
        public const string AchFavoritesNetworkLayoutDefault = "ach*fav-default-network";

        /// <summary>(Default nested layout graph mode) Use 'nested' mode display for your favorites (Default, Middle East, ...).</summary>
        public const string AchFavoritesNestedLayoutDefault = "ach*fav-default-nested";

        /// <summary>(Default graphical display mode) Use 'graphical' mode display for your favorites (Default, Middle East, ...).</summary>
        public const string AchFavoritesGraphicalLayoutDefault = "ach*fav-default-graphical";

        /// <summary>(Default matrix display mode) Use 'matrix' mode display for your favorites (Default, Middle East, ...).</summary>
        public const string AchFavoritesMatrixLayoutDefault = "ach*fav-default-matrix";

        /// <summary>(Default link display mode) Use 'link' mode display for your favorites (Default, Middle East, ...).</summary>
        public const string AchFavoritesLinkLayoutDefault = "ach*fav-default-link";

        /// <summary>(Keep existing filters while switching) Keep existing filters and sorts while switching favorite lists.</summary>
        public const string AchFavoritesKeepExistingFilters = "ach*fav-keep-filters";
    }

    /// <summary>
    /// Use this to reference known AttainResponse result containing account settings dynamic object properties. This is helpful in some
    /// situations when using typed metadata exports (like ALC) where strict typing is not allowed but flexibility of different properties is and strict access is. <see cref="AccountSettingConst">Account setting constants.</see>.
    /// </summary>
    public class AccountSettingRefs
    {
        /// <summary>
        /// (default-ach-favorite) Get or set the default Achievement Favorite name.
        /// </summary>
        public string DefaultAchFavorite = "general*default-ach-favorite";

        /// <summary>
        /// (layout-mode) Get or set the last selected nested layout mode per account.
        /// </summary>
        public string NestedLayoutMode = "nested*layout-mode";

        /// <summary>
        /// (layout-mode) Get or set the last selected raptor graph layout mode per account.
        /// </summary>
        public string RgraphLayoutMode = "rgraph*layout-mode";

        /// <summary>
        /// (show-deleted-ach) Show or hide deleted achievements.
        /// </summary>
        public string ShowDeletedAchievements = "general*show-deleted-ach";

        /// <summary>
        /// (peer-view-access) Get or set the user viewing preferences for viewing peers' achievements, 'Modified by the user's access to other accounts'="modified-by-user-access", 'Use the organization's user settings defaults'="use-org-settings", 'All accounts exlcuding those selected'="excludes", 'Only account selected'="includes".
        /// </summary>
        public string SecurityPeerViewAccess = "security*peer-view-access";

        /// <summary>
        /// (peer-view-access-includes) Get or set the the accounts that can be concurrently seen in the achievements list.
        /// </summary>
        public string SecurityPeerViewAccessIncludes = "security*peer-view-access-includes";

        /// <summary>
        /// (peer-view-access-excludes) Get or set the accounts that cannot be concurrently seen in the achievements list.
        /// </summary>
        public string SecurityPeerViewAccessExcludes = "security*peer-view-access-excludes";

        /// <summary>
        /// (template) Weekly email template setting.
        /// </summary>
        public string WeeklyEmailTemplate = "weekly-email*template";

        /// <summary>
        /// (customer-data-sync-mode) Get or set the customer data sync mode 'Aggregated changes',"aggregate"', 'Per record event notifications'="event"', 'Disabled data synchronization'="off".
        /// </summary>
        public string SyncCustomerDataSyncMode = "sync*customer-data-sync-mode";

        /// <summary>
        /// (customer-data-sync-range) Get or set the last customer data sync range 'for the last 0 hours'="0"', 'for the last 1 hours'="1"', 'for the last 2 hours'="2"', 'for the last 24 hours'="24"', 'for the last 48 hours'="48"'.
        /// </summary>
        public string SyncCustomerDataSyncRange = "sync*customer-data-sync-range";

        /// <summary>
        /// (Achievements) Get or set the Achievements page defaults.
        /// </summary>
        public string Achievements = "Achievements";

        /// <summary>
        /// (approve-popup) Use 'approve' checkbox with popup panel and 'Finish' form or no popup panel with just 'Finish' form for approving achievement.
        /// </summary>
        public string UseApprovePopup = "general*approve-popup";

        /// <summary>
        /// (show-inactive-ind) Show individuals who are marked inactive on organizational pages (like Users page).
        /// </summary>
        public string ShowInactiveInd = "general*show-inactive-ind";

        /// <summary>
        /// (description-under-title) Flag to show description under title rather than being a separate section in Achievement detail page
        /// </summary>
        public string ShowDescriptionUnderTitleInDetail = "achdetail*description-under-title";

        /// <summary>
        /// New user interface flag.
        /// </summary>
        public string NewUI = "general*new-ui";

        /// <summary>
        /// Release Mode.
        /// </summary>
        public string ReleaseMode = "general*release-mode";

        /// <summary>
        /// UX Animations.
        /// </summary>
        public string UXAnimations = "general*ux-animations";

        /// <summary>Controls whether empty optional detail sections (Diagram, Related, Associations, Responded) are expanded on first load.</summary>
        public string ExpandDetailEmptySections = "detail*expand-empty-sections";

        /// <summary>(Default list display mode) Use 'list' mode display for your favorites (Default, Middle East, ...).</summary>
        public string AchFavoritesListLayoutDefault = "ach*fav-default-list";

        /// <summary>(Default preview display mode) Use 'preview' mode display for your favorites (Default, Middle East, ...).</summary>
        public string AchFavoritesPreviewLayoutDefault = "ach*fav-default-preview";

        /// <summary>(Default network layout graph mode) Use 'netowrk' mode display for your favorites (Default, Middle East, ...).</summary>
        public string AchFavoritesNetworkLayoutDefault = "ach*fav-default-network";

        /// <summary>(Default nested layout graph mode) Use 'nested' mode display for your favorites (Default, Middle East, ...).</summary>
        public string AchFavoritesNestedLayoutDefault = "ach*fav-default-nested";

        /// <summary>(Default graphical display mode) Use 'graphical' mode display for your favorites (Default, Middle East, ...).</summary>
        public string AchFavoritesGraphicalLayoutDefault = "ach*fav-default-graphical";

        /// <summary>(Default matrix display mode) Use 'matrix' mode display for your favorites (Default, Middle East, ...).</summary>
        public string AchFavoritesMatrixLayoutDefault = "ach*fav-default-matrix";

        /// <summary>(Default link display mode) Use 'link' mode display for your favorites (Default, Middle East, ...).</summary>
        public string AchFavoritesLinkLayoutDefault = "ach*fav-default-link";

        /// <summary>(Keep existing filters while switching) Keep existing filters and sorts while switching favorite lists.</summary>
        public string AchFavoritesKeepExistingFilters = "ach*fav-keep-filters";
    }
}
