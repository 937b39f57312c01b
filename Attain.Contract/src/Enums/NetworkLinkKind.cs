/*
 * Undefined is 0; the names pair the kinds of the two linked items.
 */
namespace Attain.Contract.Enums;

public enum NetworkLinkKind
{
    Undefined = 0,
    AchToAch = 1,
    AchToInd = 2,
    IndToInd = 3,
    IndToOrg = 4,
    AchToOrg = 5
}
