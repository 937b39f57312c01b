/*
 * Lists the string keys under which settings are stored and looked up. Each key is a prefix, an
 * asterisk and a hyphenated name. The prefix groups related keys, such as job, etl, acc, auth,
 * help and signal, and ref covers most of the rest. Only the string matters to a lookup, so a
 * field name and its key can differ in wording.
 */
namespace Attain.Contract
{
    /// <summary>
    /// Keys are instance fields that are neither static nor readonly. Each reader needs a new
    /// SettingRefs() and gets its own copy, which code could reassign without affecting other
    /// instances.
    /// </summary>
    public class SettingRefs
    {
        /// <summary>
        /// Keys for the achievement date defaults and the create-status default share the ach-
        /// stem.
        /// </summary>
        public string AchStartDateDefault = "ref*ach-start-date-default";
        public string AchEndDateDefault = "ref*ach-end-date-default";
        public string AchClearDate = "ref*ach-clear-date";
        public string AchStatusCreateDefault = "ref*ach-status-create-default";

        public string LayoutXMatrixAchTypes = "ref*layout-x-matrix-ach-types";

        /// <summary>
        /// Email keys carry an extra sa- segment after the prefix, so a search for "ref*email"
        /// finds none of them. Server name, port, username, password, SSL and TLS each have their
        /// own key.
        /// </summary>
        public string EmailNotifications = "ref*sa-email-notifications";
        public string EmailServerName = "ref*sa-email-server-name";
        public string EmailServerPort = "ref*sa-email-server-port";
        public string EmailServerUsername = "ref*sa-email-server-username";
        public string EmailServerPassword = "ref*sa-email-server-password";
        public string EmailServerSSL = "ref*sa-email-server-ssl";
        public string EmailServerTLS = "ref*sa-email-server-tls";

        public string AchToIndAutoLinkSignedInUser = "ref*ach-to-ind-autolink-signedinuser";

        public string ShowLinkedItems = "ref*show-linked-items";

        public string PercentCompleteStep = "ref*percent-complete-step";

        /// <summary>
        /// These two keys use the app prefix rather than ref, so a search restricted to ref keys
        /// skips them.
        /// </summary>
        public string AppRequiredVersion = "app*required-version";
        public string AppRequiredUpdate = "app*required-update";

        /// <summary>
        /// The store key appends -store to the threshold key, so a starts-with match on the
        /// threshold key also returns it.
        /// </summary>
        public string PerformanceAlertEmail = "ref*performance-alert-email";
        public string PerformanceAlertThreshold = "ref*performance-alert-threshold";
        public string PerformanceAlertThresholdStore = "ref*performance-alert-threshold-store";

        /// <summary>
        /// The field name and the key differ in wording: the key reads
        /// ach-create-requires-managers-ach.
        /// </summary>
        public string CreateRequiresManagerAchievement = "ref*ach-create-requires-managers-ach";

        public string SendSummaryEmailAsManager = "ref*send-summary-email-as-manager";

        public string UpdatesEmail = "ref*updates-email";

        /// <summary>
        /// Job keys do not always echo their field names. For example, JobCountOverdueAchievements
        /// is job*ach-overdue and JobCountOverdueIndicators is job*ach-indicator-overdue.
        /// </summary>
        public string JobWeeklyEmails = "job*weekly-emails";
        public string JobAutoUserAdmin = "job*auto-user-admin";
        public string JobCountOverdueAchievements = "job*ach-overdue";
        public string JobCountOverdueIndicators = "job*ach-indicator-overdue";
        public string JobAchSuggestions = "job*ach-suggestions"; //for v6

        public string ShowAchDetailFooter = "ref*show-ach-detail-footer";

        public string FcmServerKey = "ref*fcm-server-key";
        public string PushNotifications = "ref*sa-cloud-notifications";

        public string EtlIgnoredAccounts = "etl*ignored-accounts";

        /// <summary>
        /// Apple push keys come in matching cert, prod and pass triples for iOS and macOS under the
        /// apns prefix.
        /// </summary>
        public string APNSiOSCert = "apns*ios-cert";
        public string APNSiOSProd = "apns*ios-prod";
        public string APNSiOSPass = "apns*ios-pass";
        public string APNSMacOSCert = "apns*macos-cert";
        public string APNSMacOSProd = "apns*macos-prod";
        public string APNSMacOSPass = "apns*macos-pass";

        public string ReportsUsersEmailQualifier = "reports*user-email-qualifier";

        public string UsePrecalcIndHierarchy = "ref*use-precalculated-ind-hierarchy";

        public string RgraphLineColor = "rgraph*line-color";
        public string RgraphLineWidth = "rgraph*line-width";
        public string RgraphSelectedLineColor = "rgraph*selected-line-color";
        public string RgraphSelectedLineWidth = "rgraph*selected-line-width";

        public string MoveablePopups = "ui*moveable-popups";

        public string DeletedAchNeedReapproval = "ref*del-ach-need-reapproval";

        public string ShowPriorityField = "ref*show-priority-field";
        /// <summary>
        /// This key extends the ShowPriorityField key with -max-value, so a starts-with match on
        /// the show key also finds it.
        /// </summary>
        public string PriorityFieldMaxValue = "ref*show-priority-field-max-value";

        /// <summary>
        /// All three sync keys start with sync*customer-data-sync, so a prefix search for the first
        /// key also returns the mode and range keys.
        /// </summary>
        public string SyncCustomerDataSync = "sync*customer-data-sync";
        public string SyncCustomerDataSyncMode = "sync*customer-data-sync-mode";
        public string SyncCustomerDataSyncRange = "sync*customer-data-sync-range";

        public string EnableDeliverableLabel = "ref*enable-deliverable-label";//V.6

        public string AllowAllIndForLinking = "ref*allow-all-ind-linking";

        public string ApproveTriggers = "ref*approve-triggers";

        public string AutoUserAdminMethod = "etl*auto-user-admin-method";

        public string AchDeliverableNewLayout = "ui*ach-deliverable-new-layout";

        public string ApprovePopup = "ref*approve-popup"; //V.6
        public string AdvancedApproveEnabled = "ref*approve-advanced-enabled"; //V.6

        //Version 6
        // - Account policy
        public string AccMinPasswordLength = "acc*min-password-length"; //8
        /// <summary>
        /// Account policy keys use the acc prefix. The failed sign-in group has separate keys for
        /// turning enforcement on, for the attempt limit and window, and for permanent lockout and
        /// lockout duration.
        /// </summary>
        public string AccEnforcePasswordComplexity = "acc*enforce-password-complexity"; //0
        public string AccEnforcePasswordReusePolicy = "acc*enforce-password-reuse-policy"; //0
        public string AccEnforcePasswordChangeDays = "acc*enforce-password-change-days"; //0
        public string AccEnforceSignInExpiration = "acc*enforce-signin-expiration"; //0
        public string AccEnforceFailedSignInLimit = "acc*enforce-failed-signin-limit"; //0
        public string AccFailedSignInAttemptsLimit = "acc*failed-signin-attempts-limit"; //5
        public string AccFailedSignInAttemptsWindow = "acc*failed-signin-attempts-window"; //90
        public string AccFailedSignInPermanentLockout = "acc*failed-signin-permanent-lockout"; //0
        public string AccFailedSignInLockoutDuration = "acc*failed-signin-lockout-duration"; //15

        /// <summary>
        /// Multi-factor keys use the auth prefix. The app and email methods each have separate
        /// enable and code-timeout keys, and a defer flag is paired with a day count.
        /// </summary>
        public string AuthMfaEnabled = "auth*mfa-enabled"; //0
        public string AuthMfaAdminOnly = "auth*mfa-admin-only"; //0
        public string AuthMfaAlgorithm = "auth*mfa-algorithm"; //1
        public string AuthMfaAppEnabled = "auth*mfa-app-enabled"; //0
        public string AuthMfaAppCodeTimeout = "auth*mfa-app-code-timeout"; //30
        public string AuthMfaEmailEnabled = "auth*mfa-email-enabled"; //0
        public string AuthMfaEmailCodeTimeout = "auth*mfa-email-code-timeout"; //1
        public string AuthMfaDeferEnabled = "auth*mfa-defer-enabled"; //0
        public string AuthMfaDeferDays = "auth*mfa-defer-days";//7

        public string EtlHierarchyEmailFilter = "etl*hierarchy-email-filter";//[]
        public string EtlEmailFilter = "etl*email-filter";//[]
        public string EtlActiveAchDeactivating = "etl*active-ach-deactivating";//0
        public string EtlActivateAccounts = "etl*activate-accounts";//0

        public string LoginWelcomeParagraph1 = "login*welcome-paragraph1";

        public string LoginWelcomeParagraph2 = "login*welcome-paragraph2";

        public string PercentCompleteLabelInList = "ref*percent-complete-label-in-list";

        /// <summary>
        /// EtlEnable and the manual manager override key share the etl*enable stem, so a prefix
        /// match on the first also returns the second.
        /// </summary>
        public string EtlEnable = "etl*enable"; //0

        public string EtlEnableManualManagerOverride = "etl*enable-manual-manager-override"; //0

        public string ShowSettingForDescriptionUnderTitleInDetail = "ref*ach-show-sett-descr-under-title"; //0

        public string NewSecurity = "ref*new-security"; //new security model
        /// <summary>
        /// This key separates prefix and name with @ instead of *, so it has to be matched exactly
        /// as written.
        /// </summary>
        public string ForceNewUserInterface = "ref@new-ui-forced"; //1 = to force new UI
        public string StaticSecondaryFilters = "ref*static-secondary-filters"; //0
        public string SecurityValidationMode = "ref*security-validation-mode"; //0
        public string SecurityValidationRecalcWhenError = "ref*security-validation-recalc-when-error"; //0
        public string SecurityV7inV6 = "ref*security-v7-in-v6"; //0 = do not use new security model in V6 backwards compatible mode
        public string AchShowOwnersEffort = "ref*ach-show-owners-effort"; //0
        public string AchShowOwnersIncentive = "ref*ach-show-owners-incentive"; //0

        /// <summary>
        /// Integration switches use the itgs prefix and are kept apart from the connection fields
        /// in IntegrationsSettings.
        /// </summary>
        public string DevOpsEnabled = "itgs*devops-enabled"; //0
        public string MsProjEnabled = "itgs*msproj-enabled"; //0
        public string ServiceNowEnabled = "itgs*servicenow-enabled"; //0

        /// <summary>
        /// This key names its unit as days. The Teams chat key below holds hours, although its key
        /// string ends in -expire.
        /// </summary>
        public string DeviceTokenTimespanDays = "ref*sa-device-token-timespan-days"; //15

        public string TeamsChatSubscriptionTimespanHours = "ref*msg-teams-chat-webhook-expire";//23

        /// <summary>
        /// Alert settings come as an enabled key and a details key that share the ach-alerts stem.
        /// </summary>
        public string AchAlertsEnabled = "ref*ach-alerts-enabled";
        public string AchAlertsDetails = "ref*ach-alerts-details";

        public string NoProxyAccessToIndAttachments = "ref*no-proxy-access-to-ind-attachments"; //0

        //HELP SETTTINGS
        //Help items are stored in [SettingString]
        public string HelpSupport = "help*support"; //[{"label":"","href":""}]
        /// <summary>
        /// Each help area has its own key, and all of them share the label-and-href shape noted on
        /// each line.
        /// </summary>
        public string HelpUserGuide = "help*user-guide"; //[{"label":"","href":""}]
        public string HelpWhatsNew = "help*whats-new"; //[{"label":"","href":""}]
        public string HelpHighlights = "help*highlights"; //[{"label":"","href":""}]
        public string HelpPrivacyPolicy = "help*privacy-policy"; //[{"label":"","href":""}]
        public string HelpAbout = "help*about"; //[{"label":"","href":""}]
        public string HelpGlossary = "help*glossary"; //[{"label":"","href":""}]
        public string HelpGettingStarted = "help*getting-started"; //[{"label":"","href":""}]

        public string SetAccLiveDateAuto = "ref*set-acc-live-date-auto"; //0

        public string Security75 = "ref*security-75";
        public string AchSummaryUsersScope = "ref*ach-summary-users-scope";

        // --- AI / signals ---
        public string AiModuleEnabled = "ref*ai-module-enabled";
        /// <summary>
        /// This key sits under the AI heading but uses ref and concerns account live dates, like
        /// SetAccLiveDateAuto above.
        /// </summary>
        public string IgnoreAccountLiveDates = "ref*ignore-account-live-dates";

        // signal tuning
        public string SignalAgeThresholdDays = "signal*age-threshold-days";
        /// <summary>
        /// AI connection keys sit under ref with an ai-module- stem and cover an endpoint, an API
        /// key, two deployment names and a token limit. Tuning values use the signal prefix.
        /// </summary>
        public string AiModuleEndpoint = "ref*ai-module-endpoint";
        public string AiModuleApiKey = "ref*ai-module-apikey";
        public string AiModuleChatDeployment = "ref*ai-module-chat-deployment";
        public string AiModuleEmbeddingDeployment = "ref*ai-module-embedding-deployment";
        public string AiModuleSafeInputTokens = "ref*ai-module-safe-input-tokens";
        public string SignalSemanticSimilarityThreshold = "signal*semantic-similarity-threshold";
        public string SignalMissingCoverageTokenBudget = "signal*missing-coverage-token-budget";
    }
}
