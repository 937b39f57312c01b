/*
 * One bit per role, so a combined summary such as Owner|Manager is 20 and HasFlag can test each
 * role separately.
 */
namespace Attain.Contract.Enums;

// Expectation is we can bitwise-OR these (for combined contribution summaries)
[Flags]
public enum Role
{
    None = 0,
    Administrator = 1,
    Viewer = 2,
    Owner = 4,
    Peer = 8,
    Manager = 16,
    Report = 32,
    Contributor = 64,
    Leader = 128,

    // Another name of Contributor: a linked collaborator (shared chats, achievement links).
    Collaborator = Contributor
}
