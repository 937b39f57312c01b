/*
 * The achievement sort options: the InternalRef of the seeded REFSort rows of the achievement
 * subject (see REFSortSeedDataProvider), as constants for a switch over a sort reference.
 */
namespace Attain.Contract
{
    public static class EnumSortBy
    {
        public const int A2A_ByEndDateAtoZ = 1;
        public const int A2A_ByEndDateZtoA = 2;
        public const int A2A_ByStartDateAtoZ = 3;
        public const int A2A_ByStartDateZtoA = 4;
        public const int A2A_ByNextDateAtoZ = 5;
        public const int A2A_ByNextDateZtoA = 6;
        public const int A2A_ByLastModifiedDateAtoZ = 7;
        public const int A2A_ByLastModifiedDateZtoA = 8;
        public const int A2A_ByNameAtoZ = 9;
        public const int A2A_ByNameZtoA = 10;
        public const int A2A_ByStatusAtoZ = 11;
        public const int A2A_ByMtGt = 12;
        public const int A2A_ByLNameAtoZ = 13;
        public const int A2A_ByLNameZtoA = 14;
        public const int A2A_ByPriority = 15;
        public const int A2A_ByReviewStatus = 16;
        public const int A2A_ByClosedStatusFirst = 22;
        public const int A2A_ByClosedStatusLast = 23;
    }
}
