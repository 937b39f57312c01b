/*
 * Maps a stored theme onto its list model. With data, the mobile theme settings are read from the
 * theme's Resource JSON (the members named like MobileThemeModel's); a Resource that is missing or
 * not JSON leaves them empty.
 */
using Attain.Contract.Models;
using Newtonsoft.Json;

namespace Attain.Storage.Entities
{
    public static class REFThemeExtensions
    {
        public static ThemeItemModel ToListItemModel(this REFTheme theme, bool withData = false)
        {
            var model = new ThemeItemModel
            {
                Id = theme.Id,
                Title = theme.Title,
                Link = theme.Link,
                Active = theme.Active,
                Default = theme.Default,
                InternalRef = theme.InternalRef
            };

            if (withData && !string.IsNullOrWhiteSpace(theme.Resource))
            {
                try
                {
                    model.MobileThemeSettings = JsonConvert.DeserializeObject<MobileThemeModel>(theme.Resource);
                }
                catch (JsonException)
                {
                }
            }

            return model;
        }
    }
}
