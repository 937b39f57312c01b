/*
 * Lists the available themes along with the default one and a sign-in customization flag.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class ThemeSettingsModel
    {
        public ThemeItemModel DefaultTheme { get; set; }

        public bool CanCustomizeSignIn { get; set; }

        public ICollection<ThemeItemModel> Themes { get; set; }

        /// <summary>
        /// Themes starts empty, while DefaultTheme stays null until set.
        /// </summary>
        public ThemeSettingsModel()
        {
            Themes = new List<ThemeItemModel>();
        }

    }
}
