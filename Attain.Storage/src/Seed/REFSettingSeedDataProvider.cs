/*
 * Holds the default application settings as one fixed seed list, with each REFSetting keyed by its
 * InternalRef string. GetEntities builds every entry through one chain of New calls and applies
 * Update actions to three of them. ReadJsonResource supplies the only value that does not come
 * from a literal: it is read from a JSON resource embedded in this assembly. Most keys are a group
 * prefix, an asterisk, then a hyphenated name, with prefixes such as acc, auth, etl, job, sync and
 * help. Every Value is text that only makes sense together with the setting's DataType.
 */
using System;
using Attain.Contract.Enums;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Contract.Misc;

namespace Attain.Storage.Seed
{
    /// <summary>
    /// Exported as an ISeedDataProvider and ordered by the Settings seeder priority. It derives
    /// from SeedDataProviderBase, not from the context-aware base the organization and account
    /// providers use. Nothing in this class reads the database, so the list it returns is the same
    /// on every run except for the embedded-resource value.
    /// </summary>
    [Export(typeof(ISeedDataProvider))]
    [AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Settings)]
    public class REFSettingSeedDataProvider : SeedDataProviderBase<REFSetting>
    {
        /// <summary>
        /// InternalRef is passed to the base as the key selector. It is the same string the Update
        /// calls use to name the setting they change, so two entries must never share one.
        /// </summary>
        public REFSettingSeedDataProvider() : base(e => e.InternalRef) { }

        /// <summary>
        /// Each New returns the list, so the calls chain, and the final result of the expression is
        /// what is returned. Values stay strings whatever the DataType. Bool uses "1" or "0", and
        /// some APNs entries use "". Number holds decimal text such as "0.6" or "50000". SsList and
        /// MsList hold codes such as "8" or "hos". Every Update directly follows the New for the
        /// same key. The port is set to "587", the FCM key takes the resource JSON, and
        /// etl*active-ach-deactivating changes its DataType from Number to SsList.
        /// </summary>
        public override IList<SeedItem<REFSetting>> GetEntities() => new List<SeedItem<REFSetting>>()
            .New(new REFSetting
            {
                InternalRef = "ref*ach-start-date-default",
                DataType = SettingDataType.String,
                Title = "Achievement Start Date Default",
                Value = "1/1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ach-end-date-default",
                DataType = SettingDataType.String,
                Title = "Achievement End Date Default",
                Value = "12/31"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ach-clear-date",
                DataType = SettingDataType.Bool,
                Title = "Achievement Clear Date",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ach-status-create-default",
                DataType = SettingDataType.Bool,
                Title = "Achievement Status Create Default",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ach-to-ind-autolink-signedinuser",
                DataType = SettingDataType.SsList,
                Title = "Achievement To Individual Auto Link Signed In User",
                Value = "8"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ach-create-requires-managers-ach",
                DataType = SettingDataType.Bool,
                Title = "Create Requires Manager's Achievement",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ach-show-sett-descr-under-title",
                DataType = SettingDataType.Bool,
                Title = "Show Setting for Description under Title in Detail",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*layout-x-matrix-ach-types",
                DataType = SettingDataType.MsList,
                Title = "Layout X-Matrix Achievement Types",
                Value = "hos"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*sa-email-notifications",
                DataType = SettingDataType.Bool,
                Title = "Site Administration Email Notifications",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*sa-email-server-name",
                DataType = SettingDataType.String,
                Title = "Site Administration Email Server Name",
                Value = "smtp.vantor.example"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*sa-email-server-port",
                DataType = SettingDataType.Number,
                Title = "Site Administration Email Server Port",
                Value = "587"
            }).Update("ref*sa-email-server-port", s => { s.Value = "587"; })
            .New(new REFSetting
            {
                InternalRef = "ref*sa-email-server-username",
                DataType = SettingDataType.String,
                Title = "Site Administration Email Server Username",
                Value = "relayuser"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*sa-email-server-password",
                DataType = SettingDataType.Passwd,
                Title = "Site Administration Email Server Password",
                Value = "ENCRYPTED_PASSWORD_PLACEHOLDER"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*sa-email-server-ssl",
                DataType = SettingDataType.Bool,
                Title = "Site Administration Email Server SSL",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*sa-email-server-tls",
                DataType = SettingDataType.Bool,
                Title = "Site Administration Email Server TLS",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*show-linked-items",
                DataType = SettingDataType.Bool,
                Title = "Show Linked Items in Linking List",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*percent-complete-step",
                DataType = SettingDataType.Number,
                Title = "Percent Complete slider step",
                Value = "10"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*percent-complete-label-in-list",
                DataType = SettingDataType.Bool,
                Title = "Percent Complete Label in List and Nested",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "app*required-version",
                DataType = SettingDataType.String,
                Title = "Application Required Version",
                Value = "6.0.0.0"
            })
            .New(new REFSetting
            {
                InternalRef = "app*required-update",
                DataType = SettingDataType.Bool,
                Title = "Application Requires Forced Update",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*performance-alert-email",
                DataType = SettingDataType.String,
                Title = "Performance Alert Email",
                Value = "support@vantor.example"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*performance-alert-threshold",
                DataType = SettingDataType.Number,
                Title = "Performance Alert Threshold (milliseconds)",
                Value = "3000"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*performance-alert-threshold-store",
                DataType = SettingDataType.String,
                Title = "Performance Alert Threshold Configuration",
                Value = "{\"Default\":{\"Name\":\"*\",\"Methods\":null,\"DefaultMethod\":{\"Name\":\"*\",\"Mute\":false,\"Threshold\":3000}},\"Components\":[{\"Name\":\"Async\",\"Methods\":null,\"DefaultMethod\":{\"Name\":\"*\",\"Mute\":true,\"Threshold\":0}},{\"Name\":\"dbo\",\"Methods\":null,\"DefaultMethod\":{\"Name\":\"*\",\"Mute\":true,\"Threshold\":0}},{\"Name\":\"Etl\",\"Methods\":[{\"Name\":\"LogErrors\",\"Mute\":false,\"Threshold\":30000}],\"DefaultMethod\":{\"Name\":\"*\",\"Mute\":true,\"Threshold\":0}}]}"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*send-summary-email-as-manager",
                DataType = SettingDataType.Bool,
                Title = "Send Summary Email As Manager",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*updates-email",
                DataType = SettingDataType.String,
                Title = "Updates Email",
                Value = "Vantor Updates <updates@vantor.example>"
            })
            .New(new REFSetting
            {
                InternalRef = "job*weekly-emails",
                DataType = SettingDataType.String,
                Title = "Achievement Summary Email Schedule",
                Value = "1 1 1 1 1"
            })
            .New(new REFSetting
            {
                InternalRef = "job*auto-user-admin",
                DataType = SettingDataType.String,
                Title = "Automatic User Administration Schedule",
                Value = "1 1 1 1 1"
            })
            .New(new REFSetting
            {
                InternalRef = "job*ach-overdue",
                DataType = SettingDataType.String,
                Title = "Count Overdue Achievements Schedule",
                Value = "0 0 * * *"
            })
            .New(new REFSetting
            {
                InternalRef = "job*ach-indicator-overdue",
                DataType = SettingDataType.String,
                Title = "Count Overdue Achievement Indicators Schedule",
                Value = "0 0 * * *"
            })
            .New(new REFSetting
            {
                InternalRef = "job*ach-suggestions",
                DataType = SettingDataType.String,
                Title = "Generate Achievement Suggestions Schedule",
                Value = "0 0 * * *"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*show-ach-detail-footer",
                DataType = SettingDataType.Bool,
                Title = "Show Footer of Achievement Detail",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*fcm-server-key",
                DataType = SettingDataType.String,
                Title = "Firebase Cloud Messaging Server Key",
                Value = "FCM_SERVER_KEY_PLACEHOLDER"
            }).Update("ref*fcm-server-key", x => x.Value = ReadJsonResource("melsavik6-fcm-firebase-adminsdk-kexea-46e1798b01"))
            .New(new REFSetting
            {
                InternalRef = "ref*sa-cloud-notifications",
                DataType = SettingDataType.Bool,
                Title = "Site Administraton Cloud Notifications",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "etl*ignored-accounts",
                DataType = SettingDataType.String,
                Title = "ETL Ignored Accounts",
                Value = ""
            })
            .New(new REFSetting
            {
                InternalRef = "etl*auto-user-admin-method",
                DataType = SettingDataType.String,
                Title = "ETL Method",
                Value = "FTP"
            })
            .New(new REFSetting
            {
                InternalRef = "apns*ios-cert",
                DataType = SettingDataType.String,
                Title = "APNs iOS Certificate",
                Value = ""
            })
            .New(new REFSetting
            {
                InternalRef = "apns*ios-prod",
                DataType = SettingDataType.Bool,
                Title = "APNs iOS Production",
                Value = ""
            })
            .New(new REFSetting
            {
                InternalRef = "apns*ios-pass",
                DataType = SettingDataType.Passwd,
                Title = "APNs iOS Password",
                Value = ""
            })
            .New(new REFSetting
            {
                InternalRef = "apns*macos-cert",
                DataType = SettingDataType.String,
                Title = "APNs MacOS Certificate",
                Value = ""
            })
            .New(new REFSetting
            {
                InternalRef = "apns*macos-prod",
                DataType = SettingDataType.Bool,
                Title = "APNs MacOS Production",
                Value = ""
            })
            .New(new REFSetting
            {
                InternalRef = "apns*macos-pass",
                DataType = SettingDataType.Passwd,
                Title = "APNs MacOS Password",
                Value = ""
            })
            .New(new REFSetting
            {
                InternalRef = "reports*user-email-qualifier",
                DataType = SettingDataType.String,
                Title = "Reports Users Email Qualifier",
                Value = ""
            })
            .New(new REFSetting
            {
                InternalRef = "ref*use-precalculated-ind-hierarchy",
                DataType = SettingDataType.Bool,
                Title = "Use Precalculated Ind Hierarchy",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "rgraph*line-color",
                DataType = SettingDataType.String,
                Title = "RGraph Line Color",
                Value = "#6e6e6e"
            })
            .New(new REFSetting
            {
                InternalRef = "rgraph*line-width",
                DataType = SettingDataType.Number,
                Title = "RGraph Line Width",
                Value = "0.6"
            })
            .New(new REFSetting
            {
                InternalRef = "rgraph*selected-line-color",
                DataType = SettingDataType.String,
                Title = "RGraph Selected Line Color",
                Value = "#d3dff2"
            })
            .New(new REFSetting
            {
                InternalRef = "rgraph*selected-line-width",
                DataType = SettingDataType.Number,
                Title = "RGraph Selected Line Width",
                Value = "3"
            })
            .New(new REFSetting
            {
                InternalRef = "ui*moveable-popups",
                DataType = SettingDataType.Bool,
                Title = "Moveable Popups",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*del-ach-need-reapproval",
                DataType = SettingDataType.Bool,
                Title = "Deleted Achievements need reapproval",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*show-priority-field",
                DataType = SettingDataType.Bool,
                Title = "Show Priority Field",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*show-priority-field-max-value",
                DataType = SettingDataType.Number,
                Title = "Priority Field Max Value",
                Value = "5"
            })
            .New(new REFSetting
            {
                InternalRef = "sync*customer-data-sync",
                DataType = SettingDataType.Bool,
                Title = "Force Customer Data Sync Options",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "sync*customer-data-sync-mode",
                DataType = SettingDataType.SsList,
                Title = "Customer Data Synchronization Mode",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "sync*customer-data-sync-range",
                DataType = SettingDataType.SsList,
                Title = "Customer Data Synchronization Range",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*enable-deliverable-label",
                DataType = SettingDataType.Bool,
                Title = "Enable Deliverable Label",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*allow-all-ind-linking",
                DataType = SettingDataType.Bool,
                Title = "Allow All Individuals in Linking View",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*approve-triggers",
                DataType = SettingDataType.String,
                Title = "Approve Triggers",
                Value = "Title,Description,EndDate,Complete"
            })
            .New(new REFSetting
            {
                InternalRef = "ui*ach-deliverable-new-layout",
                DataType = SettingDataType.Bool,
                Title = "Achievement Deliverable New Layout",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*approve-popup",
                DataType = SettingDataType.Bool,
                Title = "Approve Popup",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*approve-advanced-enabled",
                DataType = SettingDataType.Bool,
                Title = "Advanced Approve Enabled",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "acc*min-password-length",
                DataType = SettingDataType.Number,
                Title = "Minimum Password Length",
                Value = "8"
            })
            .New(new REFSetting
            {
                InternalRef = "acc*enforce-password-complexity",
                DataType = SettingDataType.Bool,
                Title = "Enforce Password Complexity",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "acc*enforce-password-reuse-policy",
                DataType = SettingDataType.Number,
                Title = "Prohibit Password Reuse Number of Generations",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "acc*enforce-password-change-days",
                DataType = SettingDataType.Number,
                Title = "Enforce Password Change Number of Days",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "acc*enforce-signin-expiration",
                DataType = SettingDataType.SsList,
                Title = "Enforce Sign-In Expiration",
                Value = "1440"
            })
            .New(new REFSetting
            {
                InternalRef = "acc*enforce-failed-signin-limit",
                DataType = SettingDataType.Bool,
                Title = "Enforce Failed Sign-In Attempts Limit",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "acc*failed-signin-attempts-limit",
                DataType = SettingDataType.Number,
                Title = "Failed SignIn Attempts Limit",
                Value = "3"
            })
            .New(new REFSetting
            {
                InternalRef = "acc*failed-signin-attempts-window",
                DataType = SettingDataType.Number,
                Title = "Failed SignIn Attempts Window",
                Value = "15"
            })
            .New(new REFSetting
            {
                InternalRef = "acc*failed-signin-permanent-lockout",
                DataType = SettingDataType.Bool,
                Title = "Failed SignIn Permanent Lockout",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "acc*failed-signin-lockout-duration",
                DataType = SettingDataType.Number,
                Title = "Failed SignIn Lockout Duration",
                Value = "15"
            })
            .New(new REFSetting
            {
                InternalRef = "auth*mfa-enabled",
                DataType = SettingDataType.Bool,
                Title = "Enable MFA",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "auth*mfa-admin-only",
                DataType = SettingDataType.Bool,
                Title = "Only for Administrators",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "auth*mfa-algorithm",
                DataType = SettingDataType.SsList,
                Title = "One-Time Password Generation Algoritm",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "auth*mfa-app-enabled",
                DataType = SettingDataType.Bool,
                Title = "Enable use of Authenticator apps",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "auth*mfa-app-code-timeout",
                DataType = SettingDataType.Number,
                Title = "Authenticator One-Time Password Timeout (secs)",
                Value = "30"
            })
            .New(new REFSetting
            {
                InternalRef = "auth*mfa-email-enabled",
                DataType = SettingDataType.Bool,
                Title = "Enable use of emails",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "auth*mfa-email-code-timeout",
                DataType = SettingDataType.Number,
                Title = "Email One-Time Password Timeout (secs)",
                Value = "300"
            })
            .New(new REFSetting
            {
                InternalRef = "auth*mfa-defer-enabled",
                DataType = SettingDataType.Bool,
                Title = "Defer MFA after successful sign-in",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "auth*mfa-defer-days",
                DataType = SettingDataType.Number,
                Title = "Defer MFA Period (days)",
                Value = "30"
            })
            .New(new REFSetting
            {
                InternalRef = "etl*hierarchy-email-filter",
                DataType = SettingDataType.String,
                Title = "ETL Hierarchy Email Filter",
                Value = ""
            })
            .New(new REFSetting
            {
                InternalRef = "etl*email-filter",
                DataType = SettingDataType.String,
                Title = "ETL Email Filter",
                Value = ""
            })
            .New(new REFSetting
            {
                InternalRef = "etl*active-ach-deactivating",
                DataType = SettingDataType.Number,
                Title = "ETL Active Achievements Deactivating",
                Value = "1"
            })
            .Update("etl*active-ach-deactivating", x => x.DataType = SettingDataType.SsList)
            .New(new REFSetting
            {
                InternalRef = "etl*activate-accounts",
                DataType = SettingDataType.Bool,
                Title = "Activate Accounts in ETL",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "etl*enable",
                DataType = SettingDataType.Bool,
                Title = "Enable ETL",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "etl*enable-manual-manager-override",
                DataType = SettingDataType.Bool,
                Title = "Enable Manual Manager Override",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "login*welcome-paragraph1",
                DataType = SettingDataType.String,
                Title = "Login Welcome Paragraph 1",
                Value = "<span class=\"ObjNote1\">Note:</span> This system contains Controlled Unclassified Information (CUI)."
            })
            .New(new REFSetting
            {
                InternalRef = "login*welcome-paragraph2",
                DataType = SettingDataType.String,
                Title = "Login Welcome Paragraph 2",
                Value = "By signing in, I acknowledge I am accessing a Vantor system that is provided for authorized use only and failure to abide by the terms and other parts of the end user agreement may result in revoked or suspended access privileges."
            })
            .New(new REFSetting
            {
                InternalRef = "ref*new-security",
                DataType = SettingDataType.Bool,
                Title = "New Security",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref@new-ui-forced",
                DataType = SettingDataType.Bool,
                Title = "Force New User Interface (overrides New Layout Switch feature)",
                Value = "1"
            })            
            .New(new REFSetting
            {
                InternalRef = "ref*static-secondary-filters",
                DataType = SettingDataType.Bool,
                Title = "Static Secondary Filters",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*security-validation-mode",
                DataType = SettingDataType.SsList,
                Title = "Security Validation Mode",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*security-validation-recalc-when-error",
                DataType = SettingDataType.Bool,
                Title = "Security Validation Recalc When Error",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*security-v7-in-v6",
                DataType = SettingDataType.Bool,
                Title = "Use V7 security in V6",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ach-show-owners-effort",
                DataType = SettingDataType.Bool,
                Title = "Show Min/Max Effort for Owners",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ach-show-owners-incentive",
                DataType = SettingDataType.Bool,
                Title = "Show Incentive for Owners",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "itgs*msproj-enabled",
                DataType = SettingDataType.Bool,
                Title = "Enable Microsoft Project",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ach-alerts-enabled",
                DataType = SettingDataType.Bool,
                Title = "Enable Achievements Alerts",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ach-alerts-details",
                DataType = SettingDataType.Bool,
                Title = "Include Detail in Achievement Notifcations",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*no-proxy-access-to-ind-attachments",
                DataType = SettingDataType.Bool,
                Title = "No Proxy Access to Ind Attachments",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "help*support",
                DataType = SettingDataType.Bool,
                Title = "Support",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "help*getting-started",
                DataType = SettingDataType.Bool,
                Title = "Getting Started",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "help*glossary",
                DataType = SettingDataType.Bool,
                Title = "Glossary",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "help*user-guide",
                DataType = SettingDataType.Bool,
                Title = "User Guide",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "help*whats-new",
                DataType = SettingDataType.Bool,
                Title = "Whats New",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "help*highlights",
                DataType = SettingDataType.Bool,
                Title = "Highlights",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "help*privacy-policy",
                DataType = SettingDataType.Bool,
                Title = "Privacy Policy",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "help*about",
                DataType = SettingDataType.Bool,
                Title = "About",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*set-acc-live-date-auto",
                DataType = SettingDataType.Bool,
                Title = "Set Account Live Date Automatically",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*security-75",
                DataType = SettingDataType.Bool,
                Title = "Security 7.5",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ach-summary-users-scope",
                DataType = SettingDataType.Number,
                Title = "Achievement Summary Users Scope",
                Value = "1"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ignore-account-live-dates",
                DataType = SettingDataType.Number,
                Title = "Ignore Account Live Dates",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-enabled",
                DataType = SettingDataType.Bool,
                Title = "AI Module Enabled",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "signal*age-threshold-days",
                DataType = SettingDataType.Number,               // int
                Title    = "Signal Age Threshold Days",
                Value    = "30"
            })
            .New(new REFSetting
            {
                InternalRef = "signal*semantic-similarity-threshold",
                DataType = SettingDataType.Number,
                Title    = "Signal Semantic Similarity Threshold",
                Value    = "0.7"
            })
            .New(new REFSetting
            {
                InternalRef = "signal*missing-coverage-token-budget",
                DataType = SettingDataType.Number,                             // int
                Title    = "Missing Coverage Token Budget",
                Value    = "50000"
            });

        /// <summary>
        /// Passes the pattern Seed.Data.{0}.json and resourceName to EmbResourceReader, anchored on
        /// the assembly that holds this class. A name N therefore selects Seed.Data.N.json. Its
        /// only caller is the Update lambda for ref*fcm-server-key. That lambda body runs when the
        /// action is invoked, not when the chained list is built.
        /// </summary>
        private string ReadJsonResource(string resourceName) =>
            EmbResourceReader.FromAssemblyOf<REFSettingSeedDataProvider>("Seed.Data.{0}.json", resourceName);
    }
}
