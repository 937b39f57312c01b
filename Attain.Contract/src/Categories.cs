/*
 * The filter categories by name, as the API passes them.
 */
namespace Attain.Contract
{
    public static class Categories
    {
        public const string Achievements = "Achievements";
        public const string Individuals = "Individuals";
        public const string Organizations = "Organizations";
    }
}
