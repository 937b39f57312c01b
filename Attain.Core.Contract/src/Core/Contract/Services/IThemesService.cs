/*
 * Declares the theme service contract. Themes, their images and their style text are read by
 * internal ref. Activation, default selection and customization go by numeric id. The theme list
 * takes an includeDisabled flag that defaults to false.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Services;

public interface IThemesService : ICoreService, IServiceWithCache
{
	Task<ThemeItemModel> GetDefaultThemeAsync();

	Task<ThemeItemModel> GetThemeAsync(string internalRef);

	Task<ICollection<ThemeItemModel>> GetThemesAsync(bool includeDisabled = false);

	/// <summary>
	/// The first ref names the image and the second names the theme it belongs to.
	/// </summary>
	Task<ThemeImageModel> GetThemeImageAsync(string internalRef, string themeInternalRef);

	Task<string> GetThemeStylesAsync(string internalRef);

	Task SetThemeActiveAsync(int id, bool active);

	Task SetDefaultThemeAsync(int id);

	Task<bool> CanWriteToThemeFolderAsync();

	Task<ThemeCustomizeModel> GetCustomizationAsync(int themeId);

	Task SaveCustomizationAsync(ThemeCustomizeModel theme);
}
