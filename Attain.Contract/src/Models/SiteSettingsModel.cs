/*
 * Carries site-wide options grouped into general, ETL, global, notification, help, security and
 * tenant ETL regions. It has no logic: bools default to false, numbers to 0 and object references
 * to null, except IntegratedSystems.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class SiteSettingsModel
    {
        public ThemeItemModel DefaultTheme { get; set; }
        public bool UseDefaultStatusInAchCreate { get; set; }
        public bool ShowLinkedItemsInLinkingList { get; set; }
        public int PercentCompleteStep { get; set; }
        public bool PercentCompleteLabelInList { get; set; }
        public bool AchCreateRequiresManagerAch { get; set; }
        public bool ShowAchDetailFooter { get; set; }
        public bool MoveablePopups { get; set; }
        public bool ShowPriorityField { get; set; }
        /// <summary>
        /// Holds a bound for priority values; AchItemModel's Validate takes such a bound as its
        /// maxPriority argument.
        /// </summary>
        public int PriorityFieldMaxValue { get; set; }
        public bool EnableDeliverableLabel { get; set; }

        #region ETL
        public bool ForceSyncCustomerData { get; set; }
        /// <summary>
        /// An unset enum property holds the enum's zero value, and the same goes for SyncDataRange.
        /// </summary>
        public SynchronizationMode SyncMode { get; set; }
        public SynchronizationDataRange SyncDataRange { get; set; }
        /// <summary>
        /// Starts as an empty array through the collection expression, so reading it needs no null
        /// check unless a caller assigns null.
        /// </summary>
        public int[] IntegratedSystems { get; set; } = [];

        #endregion ETL
        #region Global
        public bool ApprovePopup { get; set; }
        public bool AdvancedApproveEnabled { get; set; }
        public bool NewSecurity { get; set; }
        public bool ForceNewUserInterface { get; set; }
        public bool ShowOwnersEffort { get; set; }
        public bool ShowOwnersIncentive { get; set; }
        /// <summary>
        /// Both spans are plain integers with no range check here, and 0 is the value when unset.
        /// </summary>
        public int DeviceTokenTimespanDays { get; set; }
        public int TeamsChatSubscriptionTimespanHours { get; set; }
        #endregion Global
        #region Notifications
        public bool AchievementAlertsEnabled { get; set; }
        public bool AchievementAlertsDetails { get; set; }
        #endregion Notifications
        #region Help
        public bool HelpSupport { get; set; }

        public bool HelpUserGuide { get; set; }
        public bool HelpWhatsNew { get; set; }
        public bool HelpHighlights { get; set; }
        public bool HelpPrivacyPolicy { get; set; }
        public bool HelpAbout { get; set; }
        public bool HelpGlossary { get; set; }
        public bool HelpGettingStarted { get; set; }
        #endregion Help
        #region Security
        public bool Security75 { get; set; }
        /// <summary>
        /// No bound is enforced here; 0 is the value when unset.
        /// </summary>
        public int PasswordMinLength { get; set; }
        public bool PasswordEnforceComplexity { get; set; }
        #endregion Security
        #region Tenant ETL configuration
        public bool EtlEnable { get; set; }
        #endregion Tenant ETL configuration

    }
}
