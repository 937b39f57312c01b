/*
 * Builds an account's effective settings in two layers. First all default setting rows are loaded,
 * Validate is called on each with the optional account context, and the results fill an
 * AccountSettingsModel. Then the account's own rows override those defaults one key at a time. An
 * override is used only when its value is non-blank and, for numeric keys, parses; otherwise the
 * default stays. Release mode can only be overridden through a context holding an alpha or beta
 * release-mode feature. Finally the weekly email template string is read as JSON for its name and
 * sections, and a failure is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Newtonsoft.Json;

namespace Attain.Storage.Entities
{
    public static class AccountSettingExtensions
    {
        /// <summary>
        /// Carries over only the key and value of an account-level setting; Id, Title, Category,
        /// DataType and Order keep the model's initial values.
        /// </summary>
        public static AccountDefaultSettingModel ToModel2(this AccountSetting entity)
            => new AccountDefaultSettingModel
            {
                InternalRef = entity.InternalRef,
                Value = entity.Value
            };

        /// <summary>
        /// acc may be null; Validate then receives null and release-mode overrides are skipped. The
        /// defaults are queried once, however many account rows are passed.
        /// </summary>
        public static AccountSettingsModel ToModel(this IList<AccountSetting> accSettings, AttainDbContext db, ILog log, IAccountContextService acc = null)
        {
            // Falls back to def when the text is null, blank or not an integer: tryParse("abc", 1)
            // returns 1 and tryParse("2", 1) returns 2. Unlike Convert.ToInt32, it does not throw.
            Func<string, int, int> tryParse = (s, def) => int.TryParse(s, out int result) ? result : def;

            // ToList runs first, so the mapping and all the FirstOrDefault lookups below work in
            // memory on one loaded list.
            var settingsDefaults = db.Set<AccountDefaultSetting>().ToList().Select(x => x.ToModel()).ToList();
            settingsDefaults.ForEach(d => d.Validate(acc));

            // A missing default key yields null, and Convert.ToInt32(null) is 0, so that flag is
            // false and ReleaseMode is 0. The sync fields fall back to Simple and Manual through
            // tryParse. A non-numeric default flag value makes Convert.ToInt32 throw here, because
            // these lookups have no try/catch.
            var settings = new AccountSettingsModel
            {
                ShowDeletedAchievements = Convert.ToInt32(settingsDefaults.FirstOrDefault(x => x.InternalRef == "general*show-deleted-ach")?.Value) == 1,
                WeeklyEmailTemplate = settingsDefaults.FirstOrDefault(x => x.InternalRef == "weekly-email*template")?.Value,
                SyncDataRange = (SynchronizationDataRange)tryParse(settingsDefaults.FirstOrDefault(x => x.InternalRef == "sync*customer-data-sync-range")?.Value, (int)SynchronizationDataRange.Simple),
                SyncMode = (SynchronizationMode)tryParse(settingsDefaults.FirstOrDefault(x => x.InternalRef == "sync*customer-data-sync-mode")?.Value, (int)SynchronizationMode.Manual),
                UseApprovePopup = Convert.ToInt32(settingsDefaults.FirstOrDefault(x => x.InternalRef == "general*approve-popup")?.Value) == 1,
                ShowInactiveIndividuals = Convert.ToInt32(settingsDefaults.FirstOrDefault(x => x.InternalRef == "general*show-inactive-ind")?.Value) == 1,
                ShowDescriptionUnderTitleInDetail = Convert.ToInt32(settingsDefaults.FirstOrDefault(x => x.InternalRef == "achdetail*description-under-title")?.Value) == 1,
                UXAnimations = Convert.ToInt32(settingsDefaults.FirstOrDefault(x => x.InternalRef == "general*ux-animations")?.Value) == 1,
                ExpandDetailEmptySections = Convert.ToInt32(settingsDefaults.FirstOrDefault(x => x.InternalRef == "detail*expand-empty-sections")?.Value) == 1,
                ReleaseMode = Convert.ToInt32(settingsDefaults.FirstOrDefault(x => x.InternalRef == "general*release-mode")?.Value)
            };

            // Rows are applied in list order, so if a key appears twice the later valid value
            // wins. Keys that match no branch are ignored.
            foreach (var s in accSettings)
            {
                if (s.InternalRef == "general*show-deleted-ach")
                {
                    // Starting from the default means a blank value or a caught parse failure
                    // leaves the flag unchanged. Any number other than exactly 1, such as 0 or 2,
                    // turns it off.
                    var showDeletedAchievements = settings.ShowDeletedAchievements;
                    if (!string.IsNullOrWhiteSpace(s.Value))
                    {
                        // Convert.ToInt32 throws on text such as "yes" or "1.5"; the empty catch
                        // swallows that, so the default is kept.
                        try
                        {
                            showDeletedAchievements = Convert.ToInt32(s.Value) == 1;
                        }
                        catch
                        {
                        }
                    }
                    settings.ShowDeletedAchievements = showDeletedAchievements;
                }
                else if (s.InternalRef == "weekly-email*template")
                {
                    var weeklyEmailTemplate = settings.WeeklyEmailTemplate;
                    if (!string.IsNullOrWhiteSpace(s.Value))
                    {
                        // Any non-blank text replaces the default template unchanged; it is read
                        // as JSON only after the loop.
                        weeklyEmailTemplate = s.Value;
                    }
                    settings.WeeklyEmailTemplate = weeklyEmailTemplate;
                }
                else if (s.InternalRef == "sync*customer-data-sync-mode")
                {
                    var syncMode = settings.SyncMode;
                    if (!string.IsNullOrWhiteSpace(s.Value))
                    {
                        // The current value is the fallback, so an unparsable value keeps the
                        // default. The cast accepts any integer, including values that name no
                        // SynchronizationMode member.
                        syncMode = (SynchronizationMode)tryParse(s.Value, (int)settings.SyncMode);
                    }
                    settings.SyncMode = syncMode;
                }
                else if (s.InternalRef == "sync*customer-data-sync-range")
                {
                    var syncRange = settings.SyncDataRange;
                    if (!string.IsNullOrWhiteSpace(s.Value))
                    {
                        // Same rule as sync mode: text that does not parse keeps the default
                        // range.
                        syncRange = (SynchronizationDataRange)tryParse(s.Value, (int)settings.SyncDataRange);
                    }
                    settings.SyncDataRange = syncRange;
                }
                else if (s.InternalRef == "general*approve-popup")
                {
                    var use = settings.UseApprovePopup;
                    if (!string.IsNullOrWhiteSpace(s.Value))
                    {
                        try
                        {
                            // Follows the same rule as the deleted-achievements flag: only 1 means
                            // true, and bad text keeps the default.
                            use = Convert.ToInt32(s.Value) == 1;
                        }
                        catch
                        {
                        }
                    }
                    settings.UseApprovePopup = use;
                }
                else if (s.InternalRef == "general*show-inactive-ind")
                {
                    var showInactive = settings.ShowInactiveIndividuals;
                    if (!string.IsNullOrWhiteSpace(s.Value))
                    {
                        try
                        {
                            showInactive = Convert.ToInt32(s.Value) == 1;
                        }
                        catch
                        {
                        }
                    }
                    settings.ShowInactiveIndividuals = showInactive;
                }
                else if (s.InternalRef == "achdetail*description-under-title")
                {
                    var showDescriptionUnderTitleInDetail = settings.ShowDescriptionUnderTitleInDetail;
                    if (!string.IsNullOrWhiteSpace(s.Value))
                    {
                        try
                        {
                            showDescriptionUnderTitleInDetail = Convert.ToInt32(s.Value) == 1;
                        }
                        catch
                        {
                        }
                    }
                    settings.ShowDescriptionUnderTitleInDetail = showDescriptionUnderTitleInDetail;
                }
                else if (s.InternalRef == "general*ux-animations")
                {
                    var uxAnimations = settings.UXAnimations;
                    if (!string.IsNullOrWhiteSpace(s.Value))
                    {
                        try
                        {
                            uxAnimations = Convert.ToInt32(s.Value) == 1;
                        }
                        catch
                        {
                        }
                    }
                    settings.UXAnimations = uxAnimations;
                }
                else if (s.InternalRef == "detail*expand-empty-sections")
                {
                    var expandDetailEmptySections = settings.ExpandDetailEmptySections;
                    if (!string.IsNullOrWhiteSpace(s.Value))
                    {
                        try
                        {
                            expandDetailEmptySections = Convert.ToInt32(s.Value) == 1;
                        }
                        catch
                        {
                        }
                    }
                    settings.ExpandDetailEmptySections = expandDetailEmptySections;
                }
                else if (s.InternalRef == "general*release-mode")
                {
                    var releaseMode = settings.ReleaseMode;
                    // The account value counts only with a non-null context that has the alpha or
                    // beta release-mode feature, plus a non-blank value. Otherwise the release
                    // mode from the defaults table stays.
                    if (acc != null && (acc.HasFeatureActually((int)FeatureType.AlphaReleaseMode) || acc.HasFeatureActually((int)FeatureType.BetaReleaseMode)) && !string.IsNullOrWhiteSpace(s.Value))
                    {
                        try
                        {
                            // Unlike the flags, the whole integer is kept, so "2" gives
                            // ReleaseMode 2.
                            releaseMode = Convert.ToInt32(s.Value);
                        }
                        catch
                        {
                        }
                    }
                    settings.ReleaseMode = releaseMode;
                }
            }

            // If the template is null or not valid JSON, or the JSON is the literal null (so
            // templ.Name throws), the error is logged. Name and Sections then keep the model's
            // initial values, and the settings are still returned.
            try
            {
                var templ = JsonConvert.DeserializeObject<JsonTemplateModel>(settings.WeeklyEmailTemplate);
                settings.WeeklyEmailTemplateName = templ.Name;
                settings.WeeklyEmailTemplateSections = templ.Sections;
            }
            catch (Exception ex)
            {
                log.Error($"Error trying to resolve JsonTemplateModel in E2MConverter for value: \"{settings.WeeklyEmailTemplate}\". Message: {ex.Message}. StackTrace: {ex.StackTrace}");
            }

            return settings;
        }
    }
}
