/*
 * Constants of the API. LinkType holds the ids of the seeded REFLinkType rows (see
 * REFLinkTypeSeedDataProvider): 5 is the plain achievement link, 6 to 14 the achievement-to-
 * individual roles.
 */
namespace Attain
{
    public static class ApiConst
    {
        public static class LinkType
        {
            public const int Linked = 5;
            public const int Accountable = 6;
            public const int Contributor = 7;
            public const int Owner = 8;
            public const int Champion = 9;
            public const int Stakeholder = 10;
            public const int PrimaryResp = 11;
            public const int SecondaryResp = 12;
            public const int Viewer = 14;
        }
    }
}
