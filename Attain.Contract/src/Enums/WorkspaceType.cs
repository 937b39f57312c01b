/*
 * Unknown is 0, and the workspace kinds are numbered 1 to 4.
 */
namespace Attain.Contract.Enums;

public enum WorkspaceType
{
    Unknown = 0,
    Production = 1,
    Draft = 2,
    Training = 3,
    Archive = 4,
}
