/*
 * Declares the theme contract: reading the default theme, one theme by reference or the whole
 * list, theme images and styles, setting a theme's active flag and the default theme, checking
 * that the theme folder is writable, and loading and saving customizations. Each async member has
 * a blocking twin with the same parameters, listed afterwards in the same order.
 */
namespace Attain.Core.Contract.Utility
{
    using Attain.Contract.Models;
    using Microsoft.AspNetCore.Http;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IThemesUtilityService : IUtilityService, IServiceWithCache
    {
        Task<ThemeItemModel> GetDefaultThemeAsync();
        Task<ThemeItemModel> GetThemeAsync(string internalRef);
        Task<ICollection<ThemeItemModel>> GetThemesAsync(bool includeDisabled = false);
        /// <summary>
        /// Takes both the image reference and a theme reference, so an image is never looked up by
        /// its own reference alone.
        /// </summary>
        Task<ThemeImageModel> GetThemeImageAsync(string internalRef, string themeInternalRef);
        Task<string> GetThemeStylesAsync(string internalRef);
        Task SetThemeActiveAsync(int id, bool active);
        Task SetDefaultThemeAsync(int id);
        Task<bool> CanWriteToThemeFolderAsync();
        Task<ThemeCustomizeModel> GetCustomizationAsync(int themeId);
        Task SaveCustomizationAsync(ThemeCustomizeModel theme);

        ThemeItemModel GetDefaultTheme();
        ThemeItemModel GetTheme(string internalRef);
        ICollection<ThemeItemModel> GetThemes(bool includeDisabled = false);
        ThemeImageModel GetThemeImage(string internalRef, string themeInternalRef);
        string GetThemeStyles(string internalRef);
        void SetThemeActive(int id, bool active);
        void SetDefaultTheme(int id);
        bool CanWriteToThemeFolder();
        ThemeCustomizeModel GetCustomization(int themeId);
        void SaveCustomization(ThemeCustomizeModel theme);
    }
}
