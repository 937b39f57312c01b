/*
 * Maps a stored theme image onto its model: the image text is the data, its key the title.
 */
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class REFThemeImageExtensions
    {
        public static ThemeImageModel ToModel(this REFThemeImage image)
        {
            return new ThemeImageModel
            {
                Id = image.Id,
                InternalId = image.InternalRef,
                Title = image.InternalRef,
                Data = image.Image,
                Dimension = image.Dimension,
                FixedValue = image.FixedValue,
                Margin = image.Margin,
                ThemeId = image.ThemeId,
                ItemId = image.ThemeId
            };
        }
    }
}
