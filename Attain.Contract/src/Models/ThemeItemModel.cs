/*
 * Describes a theme with a title, link, active and default flags, an internal reference, and
 * mobile settings that stay null until set.
 */
namespace Attain.Contract.Models
{
    public class ThemeItemModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string Title { get; set; }

        public string Link { get; set; }

        public bool Active { get; set; }

        public bool Default { get; set; }

        public string InternalRef { get; set; }

        public MobileThemeModel MobileThemeSettings { get; set; }
        #endregion Public Properties
    }
}
