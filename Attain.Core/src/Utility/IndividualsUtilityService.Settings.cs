/*
 * Builds the option lists and display labels for account settings, works out a setting's effective
 * value and returns it as a typed result, builds a default model for a new individual, and flags
 * direct managers. GetSetting first reads the default row and lets ValidateDefaultAccountSetting
 * override the default value. It then reads the account's own row, if there is one, and lets
 * ValidateAccountSetting override the chosen value before converting it to TType. ProcessSetting
 * first fills Options from the InternalRef, then derives Label from the DataType and InternalRef,
 * and finally falls back to the raw Value. Feature checks and global REFSetting flags can force a
 * value no matter what the account stored.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
    {
        /// <summary>
        /// Mutates def in place. Options are filled first so that the weekly-email branch further
        /// down can mark sections as selected on them. Label rules run afterwards in a fixed order,
        /// and a later rule overwrites an earlier one, so an InternalRef-specific label wins over
        /// the generic Bool or String label.
        /// </summary>
        public void ProcessSetting(AccountDefaultSettingModel def, List<LayoutItemModel> layouts, ICollection<TemplateModel> weeklyEmailTemplates, ICollection<ModeModel> nestedModes, List<REFFavorite> corFavs)
        {
            // Bool settings get a fixed Yes/No pair stored as "1" and "0". The show-deleted-ach
            // branch below replaces this pair when both conditions apply.
            if (def.DataType == SettingDataType.Bool)
            {
                def.Options = new List<AccountSettingsOptionModel>() { new AccountSettingsOptionModel { InternalName = "1", Title = "Yes" }, new AccountSettingsOptionModel { InternalName = "0", Title = "No" } };
            }

            if (def.InternalRef == "general*show-deleted-ach")
            {
                def.Options = new List<AccountSettingsOptionModel>() { new AccountSettingsOptionModel { InternalName = "1", Title = "Show" }, new AccountSettingsOptionModel { InternalName = "0", Title = "Hide" } };
            }
            else if (def.InternalRef == "weekly-email*template")
            {
                // Each template becomes an option, and its sections become that option's nested
                // Options. The JSON handling further down marks these nested entries as selected.
                def.Options = weeklyEmailTemplates.Select(x => new AccountSettingsOptionModel
                {
                    InternalName = x.InternalRef,
                    Title = x.Title,
                    Options = x.Sections.Select(y => new AccountSettingsOptionModel
                    {
                        InternalName = y.InternalRef,
                        Title = y.Title
                    }).ToList()
                }).ToList();
            }
            else if (def.InternalRef == "sync*customer-data-sync-mode")
            {
                // Lists every enum value, stored as its integer text with the enum name as the
                // title. A stored "2" is mapped back to its name through int.Parse further down.
                def.Options = Enum.GetValues(typeof(SynchronizationMode)).OfType<SynchronizationMode>().Select(x => new AccountSettingsOptionModel { InternalName = ((int)x).ToString(), Title = x.ToString() }).ToList();
            }
            else if (def.InternalRef == "sync*customer-data-sync-range")
            {
                def.Options = Enum.GetValues(typeof(SynchronizationDataRange)).OfType<SynchronizationDataRange>().Select(x => new AccountSettingsOptionModel { InternalName = ((int)x).ToString(), Title = x.ToString() }).ToList();
            }
            else if (def.InternalRef == "nested*layout-mode")
            {
                def.Options = nestedModes.Select(x => new AccountSettingsOptionModel { InternalName = x.InternalId, Title = x.Title }).ToList();
            }
            else if (def.InternalRef == "general*release-mode")
            {
                bool canAlpha = AccountContext.Service.HasFeatureActually((int)FeatureType.AlphaReleaseMode);
                bool canBeta = AccountContext.Service.HasFeatureActually((int)FeatureType.BetaReleaseMode);

                // Alpha and Beta are dropped unless the account has the matching feature. Every
                // other release mode passes both filters.
                def.Options = Enum.GetValues(typeof(V7ReleaseMode)).OfType<V7ReleaseMode>()
                    .Where(x => canAlpha || x != V7ReleaseMode.Alpha)
                    .Where(x => canBeta || x != V7ReleaseMode.Beta)
                .Select(x => new AccountSettingsOptionModel { InternalName = ((int)x).ToString(), Title = x.ToString() }).ToList();
            }

            if (def.DataType == SettingDataType.Bool)
            {
                // Any value other than "0", including null or an empty string, is labelled Yes.
                def.Label = def.Value == "0" ? "No" : "Yes";
            }

            if (def.DataType == SettingDataType.String)
            {
                def.Label = def.Value;
            }

            if (def.InternalRef == "nested*layout-mode")
            {
                // Falls back to the raw value when no mode's InternalId matches it.
                def.Label = nestedModes.FirstOrDefault(x => x.InternalId == def.Value)?.Title ?? def.Value;
            }

            if (def.InternalRef == "weekly-email*template")
            {
                try
                {
                    // For this setting, Value holds JSON with a template name and a list of
                    // section refs. When parsing succeeds, Value is replaced with just the name at
                    // the end of the block.
                    var tmpl = JsonConvert.DeserializeObject<JsonTemplateModel>(def.Value);

                    // The label is the matching template's title, or the name taken from the JSON
                    // when no template matches.
                    def.Label = weeklyEmailTemplates.FirstOrDefault(x => x.InternalRef == tmpl.Name)?.Title ?? tmpl.Name;

                    // In the chosen template, only the sections listed in the JSON are selected.
                    // Every section of every other template is marked selected. For example, JSON
                    // naming template A with section s1 selects A's s1 but not A's s2, and selects
                    // all of B's sections.
                    foreach (var o in def.Options)
                    {
                        if (o.InternalName == tmpl.Name)
                        {
                            foreach (var op in o.Options)
                            {
                                if (tmpl.Sections.Contains(op.InternalName))
                                {
                                    op.Selected = true;
                                }
                            }
                        }
                        else
                        {
                            foreach (var op in o.Options)
                            {
                                op.Selected = true;
                            }
                        }
                    }

                    def.Value = tmpl.Name;
                }
                catch (Exception ex)
                {
                    // When parsing fails, Value stays as the raw JSON, and Label keeps whatever an
                    // earlier step set or falls back to Value at the end.
                    Log.Error($"Error while trying to resolve JsonTemplateModel. Ex: {ex.Message}. StackTrace: {ex.StackTrace}.");
                }
            }

            if (def.InternalRef == "general*show-deleted-ach")
            {
                def.Label = def.Value == "0" ? "Hide" : "Show";
            }

            if (def.InternalRef == "sync*customer-data-sync-mode")
            {
                // A non-numeric Value makes int.Parse throw out of this method. A number with no
                // named enum member is labelled with its digits.
                def.Label = ((SynchronizationMode)int.Parse(def.Value)).ToString();
            }

            if (def.InternalRef == "sync*customer-data-sync-range")
            {
                def.Label = ((SynchronizationDataRange)int.Parse(def.Value)).ToString();
            }

            if (def.InternalRef == "general*release-mode")
            {
                def.Label = ((V7ReleaseMode)int.Parse(def.Value)).ToString();
            }

            // Only favourite-default settings ending in -list, -preview or -network are labelled
            // from corFavs. A ref with no matching favourite is shown in brackets, for example
            // "(abc)".
            if (def.InternalRef.StartsWith("ach*fav-default-"))
            {
                if (def.InternalRef.EndsWith("-list") || def.InternalRef.EndsWith("-preview") || def.InternalRef.EndsWith("-network"))
                {
                    def.Label = corFavs.FirstOrDefault(f => f.InternalRef == def.Value)?.Title ?? "(" + def.Value + ")";
                }
            }
            // Any setting that no rule above labelled gets its raw value as its label.
            if (def.Label == null)
            {
                def.Label = def.Value;
            }
        }

        /// <summary>
        /// The account id is expAccId when given, otherwise the current account's id, and null when
        /// neither exists.
        /// </summary>
        [LogBefore("get individual setting '{internalRef}' for account #{expAccId}.")]
        public TType GetSetting<TType>(string internalRef, int? expAccId = null)
        {
            var retType = typeof(TType);
            var accId = expAccId ?? AccountContext.Current?.Id;

            var accountDefaultSetting =
                Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);

            // The default row must exist: when it is missing this throws before the account's own
            // row is read.
            if (accountDefaultSetting == null) { throw new AttainException($"The account setting doesn't exist (reference: {internalRef})."); }

            var defaultValue = accountDefaultSetting.Value;

            ValidateDefaultAccountSetting(internalRef, ref defaultValue, expAccId);

            var accountSetting =
                Db.Set<AccountSetting>().FirstOrDefault(x => x.InternalRef == internalRef && x.AccountId == accId);

            // The account's own row wins over the default. The default, possibly changed by
            // validation, applies only when the account has no row.
            var setting = accountSetting != null ? accountSetting.Value : defaultValue;

            // Validation runs after the choice is made, so it can force a value even when the
            // account stored its own.
            ValidateAccountSetting(internalRef, ref setting, defaultValue, expAccId);

            // The checks run in the order int?, int, double, bool, and the first type that can
            // hold the value wins. A TType of object therefore matches int? first and gets back an
            // int or null.
            if (retType.IsAssignableFrom(typeof(int?)))
            {
                // Text that does not parse gives null here rather than zero.
                return (TType)(object)(int.TryParse(setting, out int value) ? value : (int?)null);
            }

            if (retType.IsAssignableFrom(typeof(int)))
            {
                // Text that does not parse, or null, leaves value at 0, so "abc" returns 0.
                int.TryParse(setting, out int value);
                return (TType)(object)value;
            }

            if (retType.IsAssignableFrom(typeof(double)))
            {
                // Parsed with en-US rules, so "1.5" reads as 1.5 whatever the server culture is. A
                // failure returns 0.0.
                if (double.TryParse(setting, System.Globalization.NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"),
                    out double value))
                {
                    return (TType)(object)value;
                }

                return (TType)(object)0.0;
            }

            if (retType.IsAssignableFrom(typeof(bool)))
            {
                // Only "1", after trimming, is true. "true", "yes" and null all give false.
                return (TType)(object)(setting?.Trim() == "1" ? true : false);
            }

            // Any other TType, such as string, gets the raw text cast directly.
            return (TType)(object)setting;
        }

        [LogBefore("validate default account setting '{internalRef}' for account #{expAccId}.")]
        public void ValidateDefaultAccountSetting(string internalRef, ref string defaultValue, int? expAccId = null)
        {
            // Only this setting is affected: its default becomes "1" or "0" depending on the
            // feature, whatever the stored default row says.
            if (internalRef == "general*show-inactive-ind")
            {
                bool hasLicense = AccountContext.Service.HasFeatureActually((int)FeatureType.InactiveIndividualsDefaultOn, expAccId);
                defaultValue = hasLicense ? "1" : "0";
            }
        }

        [LogBefore("validate account setting '{internalRef}' for account #{expAccId}.")]
        public void ValidateAccountSetting(string internalRef, ref string setting, string defaultValue, int? expAccId = null)
        {
            // With neither feature the value is forced to "0". With either feature, the stored or
            // default value stands.
            if (internalRef == "general*show-inactive-ind")
            {
                var hasLicense = AccountContext.Service.HasFeatureActually((int)FeatureType.InactiveIndividualsDefaultOff, expAccId);
                var hasHistoryFeature = AccountContext.Service.HasFeatureActually((int)FeatureType.InactiveIndividualsDefaultOn, expAccId);
                if (!hasLicense && !hasHistoryFeature)
                {
                    setting = "0";
                    return;
                }
            }
            else if (internalRef == "general*approve-popup")
            {
                // Forced to "0" while the global ApprovePopup flag is off.
                if (!Db.Set<REFSetting>().GetSetting<bool>(x => x.ApprovePopup))
                {
                    setting = "0";
                    return;
                }
            }
            else if (internalRef == "sync*customer-data-sync-mode")
            {
                // Uses -1 as the account id when there is neither an explicit nor a current
                // account.
                var featureTypes = Utility.Licenses.GetFeaturesForAccount(expAccId ?? AccountContext.Current?.Id ?? -1);
                var hasLicense = featureTypes.Contains(FeatureType.CustomerDataSynchronization);
                if (!hasLicense)
                {
                    // Without the license the mode is Disabled, written as its integer text so
                    // that int parsing in GetSetting and in the label code can read it.
                    setting = ((int)SynchronizationMode.Disabled).ToString();
                    return;
                }

                // When the global sync flag is on, the global mode replaces the account's value
                // entirely.
                var showSetting = Db.Set<REFSetting>().GetSetting<bool>(x => x.SyncCustomerDataSync);
                if (showSetting)
                {
                    setting = Db.Set<REFSetting>().GetSetting<string>(x => x.SyncCustomerDataSyncMode);
                }
            }
            else if (internalRef == "sync*customer-data-sync-range")
            {
                // Range has no license check; only the global flag decides whether the global
                // value replaces the account's.
                var showSetting = Db.Set<REFSetting>().GetSetting<bool>(x => x.SyncCustomerDataSync);
                if (showSetting)
                {
                    setting = Db.Set<REFSetting>().GetSetting<string>(x => x.SyncCustomerDataSyncRange);
                }
            }
            else if (internalRef == "general*new-ui")
            {
                // Forced to "0" without the NewLayoutSwitch feature.
                if (!AccountContext.Service.HasFeatureActually((int)FeatureType.NewLayoutSwitch, expAccId))
                {
                    setting = "0";
                }
            }
            else if (internalRef == "achdetail*description-under-title")
            {
                // Forced to "0" while the global flag for this detail option is off.
                var show = Db.Set<REFSetting>().GetSetting<bool>(x => x.ShowSettingForDescriptionUnderTitleInDetail);
                if (!show)
                {
                    setting = "0";
                }
            }
        }

        /// <summary>
        /// Builds an unsaved IndModel holding defaults for a new individual. Every query here is
        /// synchronous, and the result is wrapped in a completed task.
        /// </summary>
        public async Task<IndModel> GetDefaultAsync(bool manualLockTime = true)
        {
            // First throws when no active Achievements favourite exists.
            var accAchFav = Db.Set<REFFavorite>().Where(x => x.Active && x.Category == "Achievements").OrderBy(x => x.Order).First();
            // True only when single sign-on and ADFS are both enabled in settings and at least one
            // active ADFS authenticator row exists. Otherwise it is false and no count query runs.
            var hasAdfsAuth = this.AttainSettings.Authentication?.SingleSignOn ?? false ? (this.AttainSettings.Authentication?.UseAdfs ?? false) ? Db.Set<AccountAuthenticator>().Count(x => x.Active && x.Authentication == AuthType.ADFS) > 0 : false : false;

            var pEtlEnable = Db.Set<REFSetting>().GetSetting<bool>(x => x.EtlEnable);
            var setAccLiveDate = Db.Set<REFSetting>().GetSetting<bool>(x => x.SetAccLiveDateAuto);

            // First throws when the nested layout modes contain no entry with this InternalId.
            var layoutMode = GetNestedLayoutModes().First(x => x.InternalId == "nested*l1-items-no-forced");

            // Id 0 marks this as the default mode. UpdateIndAsync writes the layout setting only
            // for Id > 0, so saving this model leaves that setting untouched.
            var mode = new ModeModel()
            {
                Id = 0,
                Title = layoutMode.Title + " (Default)",
            };

            var license = Db.Set<REFLicense>().FirstOrDefault(l => l.InternalRef == "20")?.ToItemModel(Db);

            // ManualLockTime is set to the UTC date 30 days ahead only when manualLockTime and the
            // ETL flag are both true. LiveDate is set to now only when automatic live dates are
            // on. A Department with Id 0 means none, and UpdateIndAsync treats it as removing
            // department links.
            var model = new IndModel
            {
                Type = "ind",
                HasLinkedAccount = true,
                CanLinkIdentities = hasAdfsAuth,
                HasLinkedIdentity = hasAdfsAuth,
                LinkedAccount = new AccountModel
                {
                    Active = true,
                    Licenses = license == null ? new List<LicenseItemModel>() : new List<LicenseItemModel>() { license },
                    IdentityActive = true,
                    IdentityExclusive = true,
                    ManualLockTime = manualLockTime && pEtlEnable ? DateTime.UtcNow.AddDays(30).Date : null,
                    LiveDate = !setAccLiveDate ? null : DateTime.UtcNow,
                    LiveDateRequiresApproval = true
                },
                NestedLayoutMode = mode,
                Status = Db.Set<REFStatus>().Include(x => x.Subject).FirstOrDefault(s => s.Subject.InternalRef == "ind" && s.Default)?.ToItemModel(),
                ItemType = Db.Set<REFType>().Include(x => x.Subject).FirstOrDefault(t => t.Subject.InternalRef == "ind" && t.Default)?.ToItemModel(),
                DefaultAchFavorite = new FilterFavoriteModel { Id = accAchFav.Id, Title = accAchFav.Title, InternalId = accAchFav.InternalRef },
                Department = new DepItemModel { Id = 0, Title = "(none)", Active = true },
                PeerViewAccess = new PeerViewAccessModel()
            };

            return await Task.FromResult(model);
        }

        /// <summary>
        /// Sets IsManager when indModel is one of the parents linked to the logged-in individual
        /// through a RoleId 5 link. The elapsed milliseconds for the lookup are added to the
        /// internal log text.
        /// </summary>
        private string TryGetDirectManagerInfo(IndModel indModel, int loggedInIndId, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                if (Db.Set<CORIndToInd>().Where(lnk => lnk.ChildId == loggedInIndId && lnk.RoleId == 5/*<-- 5==Directly managed */).Select(lnk => lnk.ParentId).ToList().Contains(indModel.Id))
                {
                    indModel.IsManager = true;
                }

                internalLogs += $"GetInd[DirectManagers]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }
    }
}
