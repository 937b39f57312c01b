/*
 * Defines the text keys under which per-account settings are stored and looked up. Most keys take
 * a group*name form, where the text before the asterisk names an area such as general, nested,
 * security, sync or ach. AccountSettingConst exposes the keys as compile-time constants, and
 * AccountSettingRefs repeats most of the same literals as instance fields so that one object can
 * carry the whole set. The two classes share no code, so each key is written twice as a literal.
 */
namespace Attain.Contract
{
    /// <summary>
    /// Represents constants for account settings. It is used to avoid hardcoding strings throughout the codebase.
    /// </summary>
    public class AccountSettingConst
    {
        /// <summary>
        /// The unique identifier for a setting used to store the default achievement favorite.
        /// </summary>
        public const string DefaultAchFavorite = "general*default-ach-favorite";

        /// <summary>
        /// Because these are const, their text is copied into each calling assembly when that
        /// assembly is built. A changed key only reaches callers after they are rebuilt.
        /// </summary>
        public const string NestedLayoutMode = "nested*layout-mode";
        public const string NestedLayoutModeL1 = "nested*l1-items";
        public const string NestedLayoutModeL1NoForced = "nested*l1-items-no-forced";

        public const string RgraphLayoutMode = "rgraph*layout-mode";


        /// <summary>
        /// Constant representing the setting for showing deleted achievements.
        /// </summary>
        public const string ShowDeletedAchievements = "general*show-deleted-ach";

        /// <summary>
        /// These are three distinct keys. Lookups match the full text, so the shared security*
        /// prefix groups them only by convention.
        /// </summary>
        public const string SecurityPeerViewAccess = "security*peer-view-access";
        public const string SecurityPeerViewAccessIncludes = "security*peer-view-access-includes";
        public const string SecurityPeerViewAccessExcludes = "security*peer-view-access-excludes";

        public const string WeeklyEmailTemplate = "weekly-email*template";

        #region sync

        /// <summary>
        /// The region only groups these keys in the editor. It has no effect on the compiled class.
        /// </summary>
        public const string SyncCustomerDataSyncMode = "sync*customer-data-sync-mode";
        public const string SyncCustomerDataSyncRange = "sync*customer-data-sync-range";

        #endregion

        /// <summary>
        /// This is the only key without a group prefix and asterisk, so splitting it on the
        /// asterisk yields a single part.
        /// </summary>
        public const string Achievements = "Achievements";
        public const string UseApprovePopup = "general*approve-popup";
        public const string ShowInactiveInd = "general*show-inactive-ind";
        public const string ShowDescriptionUnderTitleInDetail = "achdetail*description-under-title";
        public const string NewUI = "general*new-ui";
        public const string ReleaseMode = "general*release-mode";
        public const string UXAnimations = "general*ux-animations";
        public const string ExpandDetailEmptySections = "detail*expand-empty-sections";

        /// <summary>
        /// There is one default-favorite key per achievement layout: list, preview, network,
        /// nested, graphical, matrix and link. A new layout needs a key here and a matching field
        /// in AccountSettingRefs.
        /// </summary>
        public const string AchFavoritesListLayoutDefault = "ach*fav-default-list";
        public const string AchFavoritesPreviewLayoutDefault = "ach*fav-default-preview";
        public const string AchFavoritesNetworkLayoutDefault = "ach*fav-default-network";
        public const string AchFavoritesNestedLayoutDefault = "ach*fav-default-nested";
        public const string AchFavoritesGraphicalLayoutDefault = "ach*fav-default-graphical";
        public const string AchFavoritesMatrixLayoutDefault = "ach*fav-default-matrix";
        public const string AchFavoritesLinkLayoutDefault = "ach*fav-default-link";

        public const string AchFavoritesKeepExistingFilters = "ach*fav-keep-filters";
    }

    /// <summary>
    /// Holds the same key text as instance fields rather than constants, so each value is read
    /// through an object. The two nested L1 keys have no field here.
    /// </summary>
    public class AccountSettingRefs
    {
        /// <summary>
        /// Each field repeats the literal of the same-named constant instead of referring to it.
        /// The two stay equal only while both are edited together.
        /// </summary>
        public string DefaultAchFavorite = "general*default-ach-favorite";
        public string NestedLayoutMode = "nested*layout-mode";
        public string RgraphLayoutMode = "rgraph*layout-mode";
        public string ShowDeletedAchievements = "general*show-deleted-ach";
        public string SecurityPeerViewAccess = "security*peer-view-access";
        public string SecurityPeerViewAccessIncludes = "security*peer-view-access-includes";
        public string SecurityPeerViewAccessExcludes = "security*peer-view-access-excludes";
        public string WeeklyEmailTemplate = "weekly-email*template";
        public string SyncCustomerDataSyncMode = "sync*customer-data-sync-mode";
        public string SyncCustomerDataSyncRange = "sync*customer-data-sync-range";
        public string Achievements = "Achievements";
        public string UseApprovePopup = "general*approve-popup";
        public string ShowInactiveInd = "general*show-inactive-ind";
        public string ShowDescriptionUnderTitleInDetail = "achdetail*description-under-title";
        public string NewUI = "general*new-ui";
        public string ReleaseMode = "general*release-mode";
        public string UXAnimations = "general*ux-animations";
        public string ExpandDetailEmptySections = "detail*expand-empty-sections";
        public string AchFavoritesListLayoutDefault = "ach*fav-default-list";
        public string AchFavoritesPreviewLayoutDefault = "ach*fav-default-preview";
        public string AchFavoritesNetworkLayoutDefault = "ach*fav-default-network";
        public string AchFavoritesNestedLayoutDefault = "ach*fav-default-nested";
        public string AchFavoritesGraphicalLayoutDefault = "ach*fav-default-graphical";
        public string AchFavoritesMatrixLayoutDefault = "ach*fav-default-matrix";
        public string AchFavoritesLinkLayoutDefault = "ach*fav-default-link";
        public string AchFavoritesKeepExistingFilters = "ach*fav-keep-filters";
    }
}
