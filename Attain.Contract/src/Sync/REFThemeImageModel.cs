/*
 * One image for a theme, held as a string, with its key, its dimension, fixed value and margin as
 * integers, and the ThemeId it belongs to.
 */
namespace Attain.Contract.Sync
{
    public class REFThemeImageModel
    {
        public int Id { get; set; }
        public string InternalRef { get; set; }
        public string Image { get; set; }

        public int Dimension { get; set; }
        public int FixedValue { get; set; }
        public int Margin { get; set; }

        public int ThemeId { get; set; }
    }
}
