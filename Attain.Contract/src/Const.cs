// ReSharper disable InconsistentNaming

namespace Attain.Contract;

public static class Const
{
    /// <summary>
    /// Fixed role ids kept as plain ints; they are a separate numbering from the Role flags, so
    /// ManagerRoleId is 5 while Role.Manager is 16.
    /// </summary>
    public const int ManagerRoleId = 5;
    public const int ReportRoleId = 6;
    public const int OwnerRoleId = 3;
    public const int DefaultOrgId = 1;

    /// <summary>
    /// Short lower-case keys for the two entity kinds; use these rather than inline literals.
    /// </summary>
    public const string Ach = "ach";
    public const string Ind = "ind";

    /// <summary>
    /// Every job key starts with the prefix "job*" followed by a hyphenated name, and a new job key
    /// should keep that shape.
    /// </summary>
    public const string JobAchUpdateImmediate = "job*ach-update-immediate";
    public const string JobAutoUserAdmin = "job*auto-user-admin";
    public const string JobAchSummaryReport = "job*ach-summary-report";

    public const string JobCountOverdueAchievements = "job*ach-overdue";
    public const string JobCountOverdueIndicators = "job*ach-indicator-overdue";
    public const string JobSynchronizeIntegratedSystems = "job*integrated-systems-sync";
    public const string JobExecuteScheduledCommunicationActions = "job*communication-actions-scheduled-execute";
    public const string JobAutoDeviceTokenCleanup = "job*auto-device-token-cleanup";

    // Daily per-user AIM Suggestions generation
    public const string JobAchSuggestions = "job*ach-suggestions";

    // Daily missing-coverage detection + HotExecByUserId
    // sweep. Promoted into the per-org job set alongside JobAchSuggestions;
    // the handler dispatches both internally.
    public const string JobEvaluateMissingCoverageSignals = "job*evaluate-missing-coverage-signals";

    // Help center notification event keys
    public const string SupportTicketCreated = "support-ticket-created";
    /// <summary>
    /// Event keys carry no "job*" prefix, so AchSummaryReport differs from JobAchSummaryReport only
    /// by that prefix and the two never compare equal.
    /// </summary>
    public const string PasswordResetRequested = "password-reset-requested";
    public const string PasswordResetConfirmation = "password-reset-confirmation";
    public const string AchSummaryReport = "ach-summary-report";
}
