/*
 * Describes background customization for a theme: tint color and opacity as text, an image, a URI,
 * the size as a long, and inline data.
 */
namespace Attain.Contract.Models
{
    public class ThemeCustomizeModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string BackgroundTintColor { get; set; }

        public string BackgroundTintOpacity { get; set; }

        public string BackgroundImage { get; set; }

        public string BackgroundUri { get; set; }

        public long BackgroundSize { get; set; }

        public string BackgroundData { get; set; }

        #endregion Public Properties
    }
}
