/*
 * Exposes theme operations through IThemesService by forwarding every call unchanged to
 * Utility.Themes, adding only a LogBefore description on each method.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services;

/// <summary>
/// Exported under both IThemesService and ICoreService with DependencyScope.Scoped.
/// </summary>
[ServiceFilter]
[ServiceExport(typeof(IThemesService), typeof(ICoreService), DependencyScope.Scoped)]
public class ThemesService(CoreDependencies coreDependencies)
            : CoreService(coreDependencies), IThemesService
{
    [LogBefore("get default theme")]
    public async Task<ThemeItemModel> GetDefaultThemeAsync()
    {
        return await Utility.Themes.GetDefaultThemeAsync();
    }

    /// <summary>
    /// Placeholders in braces name the method's parameters, such as internalRef here.
    /// </summary>
    [LogBefore("get theme with internal ref '{internalRef}'")]
    public async Task<ThemeItemModel> GetThemeAsync(string internalRef)
    {
        return await Utility.Themes.GetThemeAsync(internalRef);
    }

    /// <summary>
    /// includeDisabled defaults to false, so a caller that omits it passes false through.
    /// </summary>
    [LogBefore("get list of themes (includeDisabled='{includeDisabled}')")]
    public async Task<ICollection<ThemeItemModel>> GetThemesAsync(bool includeDisabled = false)
    {
        return await Utility.Themes.GetThemesAsync(includeDisabled);
    }

    [LogBefore("get image '{internalRef}' for theme ref={themeInternalRef}")]
    public async Task<ThemeImageModel> GetThemeImageAsync(string internalRef, string themeInternalRef)
    {
        return await Utility.Themes.GetThemeImageAsync(internalRef, themeInternalRef);
    }

    [LogBefore("get styles for theme ref={internalRef}")]
    public async Task<string> GetThemeStylesAsync(string internalRef)
    {
        return await Utility.Themes.GetThemeStylesAsync(internalRef);
    }

    /// <summary>
    /// No check is made here on id or active; both go through untouched.
    /// </summary>
    [LogBefore("set theme id='{id}' active='{active}'")]
    public async Task SetThemeActiveAsync(int id, bool active)
    {
        await Utility.Themes.SetThemeActiveAsync(id, active);
    }

    [LogBefore("set default theme to '{id}'")]
    public async Task SetDefaultThemeAsync(int id)
    {
        await Utility.Themes.SetDefaultThemeAsync(id);
    }

    /// <summary>
    /// Returns whatever Utility.Themes reports; this class neither caches nor inspects the result.
    /// </summary>
    [LogBefore("check theme folder write access")]
    public async Task<bool> CanWriteToThemeFolderAsync()
    {
        return await Utility.Themes.CanWriteToThemeFolderAsync();
    }

    [LogBefore("get customization for theme ID='{themeId}'")]
    public async Task<ThemeCustomizeModel> GetCustomizationAsync(int themeId)
    {
        return await Utility.Themes.GetCustomizationAsync(themeId);
    }

    /// <summary>
    /// The placeholder uses theme?.Id so that the message can still be formed when the model is
    /// null.
    /// </summary>
    [LogBefore("customize theme ID='{theme?.Id}'")]
    public async Task SaveCustomizationAsync(ThemeCustomizeModel theme)
    {
        await Utility.Themes.SaveCustomizationAsync(theme);
    }
}
