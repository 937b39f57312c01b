/*
 * Feature flags numbered explicitly from 1 to 67 with no gaps, plus Unknown as 0. Because the
 * numbers are explicit, reordering members does not change any value, and the next new flag takes
 * 68.
 */
namespace Attain.Contract.Enums;

public enum FeatureType
{
    Unknown = 0,
    MultiAccount = 1,
    LocalStorage = 2,
    LayoutHome = 3,
    LayoutList = 4,
    LayoutItem = 5,
    LayoutNetwork = 6,
    LayoutNested = 7,
    LayoutGraphical = 8,
    LayoutXMatrix = 9,
    StickyNotesEnabled = 10,
    StickyNotesAdd = 11,
    ItemSubTypesEnabled = 12,
    DeliverableTargetsEnabled = 13,
    HyperlinksAddEnabled = 14,
    LinkedIndividualsEnabled = 15,
    LinkedAchievementsEnabled = 16,
    AgreementEnabled = 17,
    SearchOptionsEnabled = 18,
    NextDateEnabled = 19,
    CreateOptionsEnabled = 20,
    SiteFacilitationEnabled = 21,
    LinkedIndividualAddEnabled = 22,
    LoggedInUserDetailEnabled = 23,
    DeliverablesEnabled = 24,
    IndicatorsEnabled = 25,
    AttachmentsEnabled = 26,
    AttachmentsAddEnabled = 27,
    SearchEngineEnabled = 28,
    PersonalizeDefaultFavoriteEnabled = 29,
    SiteSettingsEnabled = 30,
    SiteAdministrationEnabled = 31,
    SiteManagementEnabled = 32,
    WikiEditingEnabled = 33,
    HistoryEnabled = 34,
    BonusEnabled = 35,
    AchievementTypeHoshinOutcome = 36,
    AchievementL1 = 37,
    Reports = 38,
    AchievementImageEnabled = 39,
    IndividualEdit = 40,
    PeerViewAccess = 41,
    PeerViewAccessEdit = 42,
    PeerViewAccessNested = 43,
    IndividualAttachmentsEnabled = 44,
    IndividualAddAttachmentsEnabled = 45,
    ProxyIndividualWithNoAccount = 46,
    CustomerDataSynchronization = 47,
    AchievementSecurity = 48,
    LayoutStacked = 49,
    ReviewAchievements = 50,
    UnlinkManagerOrOwner = 51,
    NewLayoutSwitch = 52,
    /// <summary>
    /// InactiveIndividualsDefaultOff at 53 and InactiveIndividualsDefaultOn at 60 are separate
    /// members with unrelated numbers; nothing here ties one to the other.
    /// </summary>
    InactiveIndividualsDefaultOff = 53,
    AchievementSources = 54,
    AchievementSourcesEdit = 55,
    AlphaReleaseMode = 56,
    BetaReleaseMode = 57,
    AchievementAddSharePointAttachments = 58,
    AchievementAddTeamsChat = 59,
    InactiveIndividualsDefaultOn = 60,

    // Help system feature flags
    HelpSystemEditor = 61,
    HelpSystemManager = 62,
    HelpSystemAdmin = 63,
    /// <summary>
    /// LayoutGrid and the members after it sit under the help heading but continue the same single
    /// numbering used by all the flags.
    /// </summary>
    LayoutGrid = 64,
    AIChatAccess = 65,
    SRSAccess = 66,
    LiveAssistant = 67,
}
