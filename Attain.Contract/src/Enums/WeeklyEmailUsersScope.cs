namespace Attain.Contract.Enums;

/// <summary>
/// Controls which users are eligible to receive the weekly progress email.
/// Stored per account — no per-user opt-in/opt-out.
/// The scope identifies the type of user; the email content is identical for all recipients.
/// </summary>
public enum WeeklyEmailUsersScope
{
    /// <summary>
    /// All Active accessible users, regardless of whether they have tracked work.
    /// Intended for legacy/secondary accounts where the same people exist in AIM and Attain 6
    /// but are not yet using AIM as their working tool.
    /// </summary>
    ActiveUsers = 1,

    /// <summary>
    /// Users who own or are assigned at least one tracked Active achievement.
    /// Directly responsible users only — no managers or team members.
    /// </summary>
    UsersWithActiveAch = 2,

    /// <summary>
    /// Users with tracked work, their direct managers, and all ancestor managers up to the Owner
    /// (or CEO when no Owner title exists). Covers exactly one upward hop per user.
    /// </summary>
    UsersWithActiveAchOrTheirDirectMgmt = 3,

    /// <summary>
    /// Users with tracked work plus every manager in their full upward chain to the Owner (or CEO).
    /// Equivalent to walking the entire management hierarchy upward until CEO is reached.
    /// </summary>
    UsersWithActiveAchOrTheirAnyMgmt = 4
}
