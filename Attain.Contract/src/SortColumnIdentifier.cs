/*
 * The individual sort options: the InternalRef of the seeded REFSort rows of the individual
 * subject (see REFSortSeedDataProvider).
 */
namespace Attain.Contract
{
    public enum SortColumnIdentifier
    {
        FullNamePreferred = 17,
        FullNameDescPreferred = 18,
        ManagerFullNamePreferred = 19,
        ManagerFullNameDescPreferred = 20,
        Status = 21
    }
}
