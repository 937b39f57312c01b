/*
 * Signal type keys; OwnershipAccountability holds the same string as OwnershipAndAccountability,
 * so either one compares equal to a stored value.
 */
namespace Attain.Contract;

public static class SignalTypeConst
{
    public const string OutcomeRisk = "outcome-risk";
    public const string OwnershipAndAccountability = "ownership-and-accountability";
    public const string OwnershipAccountability = "ownership-and-accountability"; // alias
    public const string DependencyFragility = "dependency-fragility";
    public const string MissingCoverage = "missing-coverage";
}
