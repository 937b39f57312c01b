/*
 * Same members and bits as Role, so Owner|Manager is 20 in either enum and casting between them
 * keeps the value.
 */
namespace Attain.Contract.Enums;

// Expectation is we can bitwise-OR these (for combined contribution summaries)
[Flags]
public enum RoleType
{
    None = 0,
    Administrator = 1,
    Viewer = 2,
    Owner = 4,
    Peer = 8,
    Manager = 16,
    Report = 32,
    Contributor = 64,
    Leader = 128
}
