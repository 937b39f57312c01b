/*
 * Two scope roots. With no explicit values, Achievements is 0 and Individuals is 1.
 */
namespace Attain.Core.Contract.Utility
{
    public enum SecurityScopeRoot
    {
        Achievements,
        Individuals
    }
}
