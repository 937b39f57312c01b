/*
 * Reads and updates theme records (REFTheme and their REFThemeImage rows) through the shared Db
 * context, with login-page background customization as the main write path. Each Async method
 * wraps its synchronous twin: Task.FromResult runs the call on the caller's thread, while Task.Run
 * moves it to the thread pool. A theme's Resource is JSON whose CustomStyles property holds
 * Base64-encoded UTF-8 CSS. GetCustomization reads the tint color, image and opacity out of that
 * CSS with regexes. SaveCustomization validates the input, stores any uploaded image, then
 * rewrites or appends those rules and re-encodes the CSS.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Attain.Core.Utility;

[ServiceExport(typeof(IThemesUtilityService), typeof(IUtilityService))]
public class ThemesUtilityService : UtilityService, IThemesUtilityService
{
    public ThemesUtilityService(CoreDependencies coreDependencies)
        : base(coreDependencies)
    { }

    [LogBefore("get default theme")]
    public async Task<ThemeItemModel?> GetDefaultThemeAsync()
    {
        return await Task.FromResult(GetDefaultTheme());
    }

    [LogBefore("get theme '{internalRef}'")]
    public async Task<ThemeItemModel?> GetThemeAsync(string internalRef)
    {
        return await Task.FromResult(GetTheme(internalRef));
    }

    [LogBefore("get list of themes (includeDisabled='{includeDisabled}')")]
    public async Task<ICollection<ThemeItemModel>> GetThemesAsync(bool includeDisabled = false)
    {
        return await Task.FromResult(GetThemes(includeDisabled));
    }

    [LogBefore("get image '{internalRef}' for theme ref={themeInternalRef}")]
    public async Task<ThemeImageModel?> GetThemeImageAsync(string internalRef, string themeInternalRef)
    {
        return await Task.FromResult(GetThemeImage(internalRef, themeInternalRef));
    }

    [LogBefore("get styles for theme ref={internalRef}")]
    public async Task<string?> GetThemeStylesAsync(string internalRef)
    {
        return await Task.FromResult(GetThemeStyles(internalRef));
    }

    [LogBefore("set theme id='{id}' active='{active}'")]
    public async Task SetThemeActiveAsync(int id, bool active)
    {
        await Task.Run(() => SetThemeActive(id, active));
    }

    [LogBefore("set default theme to '{id}'")]
    public async Task SetDefaultThemeAsync(int id)
    {
        await Task.Run(() => SetDefaultTheme(id));
    }

    [LogBefore("check theme folder write access")]
    public async Task<bool> CanWriteToThemeFolderAsync()
    {
        return await Task.FromResult(CanWriteToThemeFolder());
    }

    [LogBefore("get customization for theme ID='{themeId}'")]
    public async Task<ThemeCustomizeModel> GetCustomizationAsync(int themeId)
    {
        return await Task.FromResult(GetCustomization(themeId));
    }

    [LogBefore("customize theme ID='{theme?.Id}'")]
    public async Task SaveCustomizationAsync(ThemeCustomizeModel theme)
    {
        await Task.Run(() => SaveCustomization(theme));
    }

    [LogBefore("get default theme")]
    public ThemeItemModel? GetDefaultTheme()
    {
        // Only a theme that is both Default and Active counts here; a default theme that has been
        // deactivated falls through to the fallback below.
        var def = Db.Set<REFTheme>().Where(t => t.Default && t.Active).FirstOrDefault()?.ToListItemModel();

        if (def == null)
        {
            // The fallback takes the first theme row with no Active filter, so a disabled theme
            // can be returned; null comes back only when the table is empty.
            var all = Db.Set<REFTheme>().FirstOrDefault();
            if (all == null)
                return null;

            def = all.ToListItemModel();
        }

        return def;
    }

    [LogBefore("get theme '{internalRef}'")]
    public ThemeItemModel? GetTheme(string internalRef)
    {
        // An unknown or inactive internalRef does not yield null; it falls back to the first theme
        // in the table, as GetDefaultTheme does.
        var def = Db.Set<REFTheme>().FirstOrDefault(t => t.InternalRef == internalRef && t.Active)?.ToListItemModel();
        if (def == null)
        {
            var all = Db.Set<REFTheme>().FirstOrDefault();
            if (all == null)
                return null;
            def = all.ToListItemModel();
        }

        return def;
    }

    [LogBefore("get list of themes (includeDisabled='{includeDisabled}')")]
    public ICollection<ThemeItemModel> GetThemes(bool includeDisabled = false)
    {
        // With includeDisabled true the filter matches every row. ToList runs the query before
        // ToListItemModel is applied, so the mapping happens in memory rather than in the database
        // query.
        return Db.Set<REFTheme>().Where(t => includeDisabled || t.Active).ToList().Select(t => t.ToListItemModel()).ToList();
    }

    [LogBefore("get image '{internalRef}' for theme ref={themeInternalRef}")]
    public ThemeImageModel? GetThemeImage(string internalRef, string themeInternalRef)
    {
        // Image refs are only unique within a theme, so the match requires both the image ref and
        // its parent theme's ref; Include loads Theme for the returned model.
        var image = Db.Set<REFThemeImage>().Include(x => x.Theme).FirstOrDefault(x => x.InternalRef == internalRef && x.Theme.InternalRef == themeInternalRef);

        return image?.ToModel();
    }

    [LogBefore("get styles for theme ref={internalRef}")]
    public string? GetThemeStyles(string internalRef)
    {
        // Unlike GetTheme, this lookup ignores Active and has no fallback, so an unknown ref
        // returns null.
        var theme = Db.Set<REFTheme>().FirstOrDefault(x => x.InternalRef == internalRef);
        if (theme?.Resource == null)
            return default;

        try
        {
            // Any failure is swallowed and yields null: invalid JSON, a missing CustomStyles
            // property, or text that is not valid Base64.
            dynamic data = JsonConvert.DeserializeObject(theme.Resource);
            return Encoding.UTF8.GetString(Convert.FromBase64String((string)data.CustomStyles));
        }
        catch { return default; }
    }


    [LogBefore("set theme id='{id}' active='{active}'")]
    public void SetThemeActive(int id, bool active)
    {
        // The feature check runs before the lookup, so it applies even when the id matches no
        // theme.
        AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.SiteSettingsEnabled);

        var theme = Db.Set<REFTheme>().FirstOrDefault(t => t.Id == id);
        if (theme != null)
        {
            theme.Active = active;
            Db.Set<REFTheme>().Update(theme);
            Db.SaveChanges();
        }
    }

    [LogBefore("set default theme to '{id}'")]
    public void SetDefaultTheme(int id)
    {
        // An id that matches no theme leaves every row unchanged and skips the cache eviction.
        var theme = Db.Set<REFTheme>().FirstOrDefault(t => t.Id == id);
        if (theme != null)
        {
            // Every currently flagged theme is cleared first, so after the single SaveChanges
            // exactly one row carries Default, even if several did before.
            foreach (var thm in Db.Set<REFTheme>().Where(t => t.Default).ToList())
            {
                thm.Default = false;
                Db.Set<REFTheme>().Update(thm);
            }

            theme.Default = true;
            Db.Set<REFTheme>().Update(theme);
            Db.SaveChanges();

            // evict cache
            try { Cache.Evict("spattain-site-theme"); } catch { }
        }
    }

    [LogBefore("check theme folder write access")]
    public bool CanWriteToThemeFolder()
    {
        try
        {
            // The check targets Content/themes under the application base directory and creates
            // that folder if it is missing, so a call can leave an empty folder behind even when
            // it returns false.
            var themeDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "themes");

            if (!Directory.Exists(themeDirectory))
                Directory.CreateDirectory(themeDirectory);

            // A fresh Guid in the name keeps concurrent checks from colliding and never touches an
            // existing file.
            var fileName = $"write_test_{Guid.NewGuid():N}.tmp";

            var fullPath = Path.Combine(themeDirectory, fileName);
            File.WriteAllText(fullPath, "test write access");

            var read = File.ReadAllText(fullPath);
            File.Delete(fullPath);

            // Reading the text back confirms that the file really holds what was written, not just
            // that the open call succeeded; any exception in the sequence is reported as false.
            return read == "test write access";
        }
        catch (UnauthorizedAccessException) { return false; }
        catch (DirectoryNotFoundException) { return false; }
        catch (IOException) { return false; }
        catch (System.Security.SecurityException) { return false; }
        catch (Exception) { return false; }
    }

    [LogBefore("get customization for theme ID='{themeId}'")]
    public ThemeCustomizeModel GetCustomization(int themeId)
    {
        var theme = Db.Set<REFTheme>().FirstOrDefault(t => t.Id == themeId);

        if (theme == null)
            throw new AttainException($"Theme #{themeId} not found.");

        // These defaults are returned unchanged for any value the CSS does not supply or cannot be
        // parsed.
        var customStyles = "";
        var tintColor = "#2b80df";
        var tintOpacity = "0";
        string? tintImage = null;

        try
        {
            dynamic data = JsonConvert.DeserializeObject(theme.Resource);
            try
            {
                customStyles = Encoding.UTF8.GetString(Convert.FromBase64String((string)data.CustomStyles));
            }
            catch { }

            // Lines are split on Environment.NewLine only, so CSS saved with other line endings is
            // searched as a single line; in each case only the first matching line is used.
            var lines = customStyles.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            // background tint color
            var tintColorLine = lines.FirstOrDefault(l => l.Contains(".loginMasterBackground") && l.Contains(" background-color"));
            // The selector ::after also contains .loginMasterBackground, so the color search could
            // match an ::after line if it came first and had a background-color.
            var tintImageLine = lines.FirstOrDefault(l => l.Contains(".loginMasterBackground::after") && l.Contains("background-image"));

            if (tintColorLine != null)
            {
                // For "background-color: #fff;" group 1 is "#fff". If the pattern does not match,
                // Value is empty rather than null, so tintColor becomes "".
                tintColor = Regex.Match(tintColorLine, @"background-color:\s*([^;]+);").Groups[1].Value;
            }

            if (tintImageLine != null)
            {
                // Only single-quoted url('...') values match; an unquoted or double-quoted url
                // gives an empty string.
                tintImage = Regex.Match(tintImageLine, @"background-image:\s*url\('([^']+)'\);").Groups[1].Value;
            }

            var tintOpacityLine = lines.FirstOrDefault(l => l.Contains(".loginMasterBackground::after") && l.Contains("opacity"));
            if (tintOpacityLine != null)
            {
                tintOpacity = Regex.Match(tintOpacityLine, @"opacity:\s*([^;]+);").Groups[1].Value;
            }
        }
        catch { }

        var model = new ThemeCustomizeModel()
        {
            Id = themeId,
            BackgroundTintColor = tintColor,
            BackgroundTintOpacity = tintOpacity,
            BackgroundImage = tintImage != null ? tintImage.Split('/').Last() : "(none)",
            BackgroundUri = tintImage,
            BackgroundSize = -1,
            BackgroundData = String.Empty
        };

        return model;
    }

    [LogBefore("customize theme ID='{theme?.Id}'")]
    public void SaveCustomization(ThemeCustomizeModel theme)
    {
        var t = Db.Set<REFTheme>().FirstOrDefault(t => t.Id == theme.Id);

        if (t == null)
            throw new AttainException($"Theme #{theme.Id} not found.");

        // Both values are spliced straight into CSS declarations and regex replacements, so they
        // are checked before anything is written.
        if (!IsCssDeclarationValue(theme.BackgroundTintColor))
            throw new AttainException("The background tint color contains invalid characters.");

        if (!IsCssDeclarationValue(theme.BackgroundTintOpacity))
            throw new AttainException("The background tint opacity contains invalid characters.");

        // The image steps run only when new image data is supplied; otherwise the stored image and
        // its url line are left as they are.
        if (!String.IsNullOrEmpty(theme?.BackgroundData))
        {
            if (!theme.BackgroundData.StartsWith("data:image/"))
                throw new AttainException("Background image type not recognized.");

            if (!CanWriteToThemeFolder())
                throw new AttainException("Missing folder permission to save the background image.");

            // The file name ends up inside url('...') and in the image path, so quotes,
            // backslashes, angle brackets and line breaks are rejected on top of the platform's
            // invalid file-name characters.
            if (theme.BackgroundImage.Any(f => Path.GetInvalidFileNameChars().Contains(f))
                || theme.BackgroundImage.IndexOfAny(new[] { '\'', '"', '\\', '<', '>', '\r', '\n' }) >= 0)
                throw new AttainException("The filename '" + theme.BackgroundImage + "' contains invalid characters.");

            try
            {
                // This is an upsert keyed by image ref and theme id, so uploading the same file
                // name again overwrites that theme's stored data.
                var img = Db.Set<REFThemeImage>().FirstOrDefault(x => x.InternalRef == theme.BackgroundImage && x.ThemeId == theme.Id);
                if (img != null)
                {
                    Db.Set<REFThemeImage>().Update(img);
                    img.Image = theme.BackgroundData;
                }
                else
                {
                    img = new()
                    {
                        Image = theme.BackgroundData,
                        InternalRef = theme.BackgroundImage,
                        ThemeId = theme.Id
                    };
                    Db.Set<REFThemeImage>().Add(img);
                }

                Db.SaveChanges();
            }
            catch (Exception ex)
            {
                // A failure while saving the image aborts the call before the CSS is touched.
                throw new AttainException("Unable to write '" + theme.BackgroundImage + "' to themes folder.", ex);
            }
        }

        try
        {
            // styleImage starts true when there is no new image, which stops the loop from
            // rewriting the image url. For example, a color-only change leaves
            // url('/theme/a/images/old.png') as it is.
            var styleImage = String.IsNullOrEmpty(theme?.BackgroundData);

            var styleTheme = false;
            var styleOpacity = false;
            dynamic data = JsonConvert.DeserializeObject(t.Resource);
            string? customStyles = String.Empty;
            try
            {
                customStyles = Encoding.UTF8.GetString(Convert.FromBase64String((string)data.CustomStyles));
            }
            catch { }
            var lines = customStyles.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            var regexOptions = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline;
            // Each property is replaced at most once, on the first line that matches it. One line
            // can satisfy several properties, and the loop stops early once all three are done.
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (!styleTheme && line.Contains(".loginMasterBackground") && line.Contains("background-color"))
                {
                    lines[i] = Regex.Replace(
                        lines[i],
                        @"background-color:\s*([^;]+);",
                        "background-color: " + theme.BackgroundTintColor + ";",
                        regexOptions);

                    styleTheme = true;
                }

                if (!styleImage && line.Contains(".loginMasterBackground::after") && line.Contains("background-image"))
                {
                    lines[i] = Regex.Replace(
                        lines[i],
                        @"background-image:\s*url\('([^']+)'\);",
                        $"background-image: url('/theme/{t.InternalRef}/images/{theme.BackgroundImage}');".Replace("$", "$$"),
                        regexOptions);

                    styleImage = true;
                }

                if (!styleOpacity && line.Contains(".loginMasterBackground::after") && line.Contains("opacity"))
                {
                    lines[i] = Regex.Replace(
                        lines[i],
                        @"opacity:\s*([^;]+);",
                        "opacity: " + theme.BackgroundTintOpacity + ";",
                        regexOptions);

                    styleOpacity = true;
                }

                if (styleImage && styleTheme && styleOpacity)
                    break;
            }

            // When no existing line held the property, a new rule is appended at the end of the
            // CSS, so it appears after earlier rules for the same selector.
            if (!styleTheme)
            {
                var newClass = ".loginMasterBackground { background-color: " + theme.BackgroundTintColor + "; }";
                lines = lines.Concat(new[] { newClass }).ToArray();
            }

            // A new image with no existing url line appends one ::after rule. If opacity was also
            // missing, it goes into that same rule; otherwise only the url is added. Without a new
            // image, a missing opacity gets its own rule.
            if (!styleImage && !String.IsNullOrEmpty(theme?.BackgroundData))
            {
                var newClass = styleOpacity ?
                    $".loginMasterBackground::after, .loginMasterBackgroundPreview {{ background-image: url('/theme/{t.InternalRef}/images/{theme.BackgroundImage}'); }}" :
                    $".loginMasterBackground::after, .loginMasterBackgroundPreview {{ background-image: url('/theme/{t.InternalRef}/images/{theme.BackgroundImage}'); opacity: {theme.BackgroundTintOpacity}; }}";
                lines = lines.Concat(new[] { newClass }).ToArray();
            }
            else if (!styleOpacity)
            {
                var newClass = ".loginMasterBackground::after, .loginMasterBackgroundPreview { opacity: " + theme.BackgroundTintOpacity + "; }";
                lines = lines.Concat(new[] { newClass }).ToArray();
            }

            // The lines are joined with the same separator used to split them, then Base64-encoded
            // back into the dynamic JSON object so that other Resource properties are kept.
            data.CustomStyles = Convert.ToBase64String(Encoding.UTF8.GetBytes(String.Join(Environment.NewLine, lines)));

            Db.Set<REFTheme>().Update(t);
            t.Resource = JsonConvert.SerializeObject(data);

            Db.SaveChanges();
        }
        catch (Exception ex)
        {
            // Any failure while parsing or saving is wrapped with the theme's Link. A previously
            // saved image is not rolled back.
            throw new AttainException("Unable to update the theme styles '" + t.Link + "'.", ex);
        }
    }

    /// <summary>
    /// Null counts as valid. The rejected characters are those that could end the declaration or
    /// open or close a block, plus markup, quotes, escapes, line breaks and the regex substitution
    /// '$'.
    /// </summary>
    private static bool IsCssDeclarationValue(string? value)
    {
        return value == null
            || value.IndexOfAny(new[] { ';', '{', '}', '<', '>', '\'', '"', '\\', '\r', '\n', '$' }) < 0;
    }
}
