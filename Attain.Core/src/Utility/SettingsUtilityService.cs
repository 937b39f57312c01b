using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Core.Jobs;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using NCrontab;
using System.Diagnostics;
using System.Linq.Expressions;
using static QRCoder.PayloadGenerator.OneTimePassword;
using Attain.Contract.Misc;
using Newtonsoft.Json;

namespace Attain.Core.Utility;

/// <summary>
/// This service provides needed information about various settings
/// </summary>
[ServiceExport(typeof(ISettingsUtilityService), typeof(IUtilityService))]
public class SettingsUtilityService : UtilityService, ISettingsUtilityService
{
    private ExportFactory<IAttainSettingsProvider> _attainSettingsProviderFactory;
    private AttainSettings AttainSettings => _attainSettingsProviderFactory.Value.Get();
    private readonly IJobScheduler _jobScheduler;
    /// <summary>
    /// The constructor
    /// </summary>
    /// <param name="coreDependencies"></param>
    /// <param name="attainSettingsProviderFactory"></param>
    /// <param name="jobScheduler"></param>
    public SettingsUtilityService(
        CoreDependencies coreDependencies,
        ExportFactory<IAttainSettingsProvider> attainSettingsProviderFactory,
        IJobScheduler jobScheduler) : base(coreDependencies)
    {
        _attainSettingsProviderFactory = attainSettingsProviderFactory;
        _jobScheduler = jobScheduler;
    }

    /// <summary>
    /// Get system setting value by expression
    /// </summary>
    /// <param name="labelExpression">Expression on refs class</param>
    /// <typeparam name="TType">Туре of value</typeparam>
    public TType GetSetting<TType>(Expression<Func<SettingRefs, string>> labelExpression)
    {
        return Db.Set<REFSetting>().GetSetting<TType>(labelExpression);
    }

    /// <summary>
    /// Get system setting by id.
    /// </summary>
    /// <param name="id">Setting id.</param>
    /// <returns>System setting.</returns>
    [LogBefore("get system setting #'{id}'.")]
    public SystemSettingModel? GetSetting(int id)
    {
        var item = Db.Set<REFSetting>().FirstOrDefault(x => x.Id == id);
        var model = item?.ToModel();

        // Decrypt stored email password
        if (model?.InternalRef == "ref*sa-email-server-password")
        {
            var sharedKey = AttainSettings.CryptoSharedKey;
            try
            {
                var unencryptedString = Crypto.DecryptStringAES(model.Value, sharedKey);
                model.Value = unencryptedString;
            }
            catch
            {
                // ignored
            }

        }

        return model;
    }

    /// <summary>
    /// Get system setting by label.
    /// </summary>
    /// <typeparam name="TType">Type of value.</typeparam>
    /// <param name="label">Setting label.</param>
    /// <returns>System setting value.</returns>
    [LogBefore("get system setting by label '{label}'.")]
    public TType GetSetting<TType>(string label)
    {
        return Db.Set<REFSetting>().GetSetting<TType>(label);
    }


    /// <summary>
    /// Get system setting by label asynchronously.
    /// </summary>
    /// <typeparam name="TType"> Type of value.</typeparam>
    /// <param name="label"> Setting label.</param>
    /// <returns>System setting value.</returns>
    [LogBefore("get system setting by label '{label}' asynchronously.")]
    public async Task<TType> GetSettingAsync<TType>(string label)
    {
        return await Task.FromResult(GetSetting<TType>(label));
    }

    /// <summary>
    /// Update system setting by id.
    /// </summary>
    /// <param name="setting"> Setting model object.</param>
    [LogBefore("update system setting #'{setting.Id}'.")]
    public void UpdateSetting(SystemSettingModel setting)
    {
        var item = Db.Set<REFSetting>().SingleOrDefault(x => x.Id == setting.Id);
        var previousValue = item!.Value;

        if (item.DataType == SettingDataType.Bool)
        {
            // Boolean settings
            item.Value = (string.IsNullOrWhiteSpace(setting.Value) || !Convert.ToBoolean(setting.Value)) ? "0" : "1";
        }
        else if (item.InternalRef == "ref*layout-x-matrix-ach-types")
        {
            // Achievement types
            var configValues = JsonConvert.DeserializeObject<List<TypItemModel>>(setting.Value);
            item.Value = string.Join(",", configValues.Select(x => x.InternalId)); // Internal Ids are actual
        }
        else if (item.InternalRef == "ref*sa-email-server-password")
        {
            // Encrypt email server password
            var sharedKey = AttainSettings.CryptoSharedKey;
            var encryptedPassword = Crypto.EncryptStringAES(setting.Value, sharedKey);
            item.Value = encryptedPassword;
        }
        else if (item.InternalRef == "ref*approve-triggers")
        {
            // Validate trigger settings
            var rawValue = setting.Value;
            if (!string.IsNullOrWhiteSpace(rawValue))
            {
                var triggers = rawValue.Split(',').Select(x => x.Trim().ToLower()).ToList() ?? [];
                if (triggers.Contains("statusid") && triggers.Contains("statusidclosed"))
                {
                    throw new AttainException("There are some duplicates in the triggers list.");
                }

                var availableTriggers = new List<string>() { 
                    "title", "description", "startdate", "enddate", "nextdate", "statusid", "typeid", "complete",
                    "statusidclosed" }.Select(x => x.ToLower()).ToList();

                if (!triggers.All(availableTriggers.Contains))
                {
                    throw new AttainException("Incorrect settings. There is something else than available triggers.");
                }
            }

            item.Value = setting.Value;
        }
        else if (item.InternalRef == "ref*performance-alert-threshold-store")
        {
            // Confirm the data can be deserialized correctly
            try {
                var threshold = (ThresholdStore)setting.Value;
                item.Value = setting.Value;
            } catch(Exception e) {
                throw new AttainException("Invalid threshold format or value.", e);
            }
        }
        else
        {
            item.Value = setting.Value;
        }

        Db.SaveChanges();

        ArgumentNullException.ThrowIfNull(item.InternalRef, "s.InternalRef");

        // Reset the system settings cache
        try
        {
            Cache.Evict(item.InternalRef);
        }
        catch
        {
            // ignored
        }

        // Reset all preset cache
        foreach (string scope in Enum.GetNames(typeof(FavoriteScope)))
        {
            try
            {
                Cache.Evict("filter-options-ach-" + scope);
            }
            catch
            {
                // ignored
            }

            try
            {
                Cache.Evict("filter-options-ind-" + scope);
            }
            catch
            {
                // ignored
            }
        }

        if (item.InternalRef == "ref*approve-triggers")
        {
            _jobScheduler.EnqueueImportant<ApproveTriggersJob>(job => job.ExecuteAsync());
        }

        if (item.InternalRef == "job*weekly-emails")
        {
            // Also update the ACH Summary Report job as it needs the same schedule as the Weekly Emails job
            ScheduleSettingAssociatedJob(setting, item.InternalRef, x => x.InternalRef == "job*ach-summary-report");
        }
        else if (item.InternalRef.ToLower().StartsWith("job*"))
        {
            // Disable job
            var job = Db.Set<SYSJob>().FirstOrDefault(x => x.InternalRef == item.InternalRef);
            if (job != null)
            {
                if (string.IsNullOrEmpty(item.Value))
                {
                    job.Active = false;
                }
                else
                {
                    job.Active = true;
                    job.Schedule = item.Value;
                }
                Db.SaveChanges();
            }

            // Reinitialize system jobs
            Jobs.ScheduleSystemJobsAsync().GetAwaiter().GetResult();
        }

        // Update passwords expire
        try
        {
            if (item.InternalRef == "acc*enforce-password-change-days" && previousValue != setting.Value)
            {
                var nextPasswordExpire = Utility.AuthSettings.GetNextPasswordExpireDate();

                foreach (var account in Db.Set<CORAccount>().Where(a => !string.IsNullOrEmpty(a.Password)))
                {
                    Db.Set<CORAccount>().Modify(account);
                    account.PasswordExpire = nextPasswordExpire;
                }

                Db.SaveChanges();
            }
        }
        catch (Exception e)
        {
            throw new AttainException("Cannot update the password expiration dates of the accounts.", e);
        }
    }

    /// <summary>
    /// Get all system settings except authentication group.
    /// </summary>
    /// <returns>System settings model object.</returns>
#pragma warning disable S3776 // Cognitive Complexity of methods should not be too high
    [LogBefore("get all system settings.")]
    public SystemSettingsModel GetSystemSettings()
    {
        // Get all items
        var settings = Db.Set<REFSetting>()
            .ToList(s =>
                !s.InternalRef.StartsWith("acc*")
                && !s.InternalRef.StartsWith("auth*mfa-")).Select(x => x.ToModel()).ToList();

        // Process special settings

        // Allowed achievement types for ACH list
        var restrictedTypes = settings.FirstOrDefault(x => x.InternalRef == "ref*layout-x-matrix-ach-types");
        if (restrictedTypes != null)
        {
            IEnumerable<string>? arrTypes = restrictedTypes.InternalValue.Split(',').Select(x => x.Trim());
            string serializedValue = JsonConvert.SerializeObject(Db.Set<REFType>().Include(x => x.Subject)
                .Where(x => arrTypes.Contains(x.InternalRef)).ToList().Select(x =>
                            x.ToItemModel(Db)).ToList());

            restrictedTypes.InternalValue = serializedValue;
        }

        // Decrypt stored email password
        var emailPassword = settings.FirstOrDefault(x => x.InternalRef == "ref*sa-email-server-password");
        if (emailPassword != null)
        {
            var sharedKey = AttainSettings.CryptoSharedKey;
            try
            {
                var unencryptedString = Crypto.DecryptStringAES(emailPassword.Value, sharedKey);
                emailPassword.Value = unencryptedString;
            }
            catch
            {
                // ignored
            }

        }

        // Sync modifier
        var syncMode = settings.FirstOrDefault(x => x.InternalRef == "sync*customer-data-sync-mode");
        AccountSettingsOptionModel? syncModeValues = CoreUtils.EnumToAccountSettingsOptionModel((SynchronizationMode)int.Parse(syncMode!.InternalValue));
        syncMode.InternalValue = JsonConvert.SerializeObject(syncModeValues);

        // Sync range
        var syncRange = settings.FirstOrDefault(x => x.InternalRef == "sync*customer-data-sync-range");
        AccountSettingsOptionModel? syncRangeModeValues = CoreUtils.EnumToAccountSettingsOptionModel((SynchronizationDataRange)int.Parse(syncRange!.InternalValue));
        syncRange.InternalValue = JsonConvert.SerializeObject(syncRangeModeValues);

        var autoUserAdminMethod = settings.FirstOrDefault(x => x.InternalRef == "etl*auto-user-admin-method");
        var autoUserAdminVM = new AccountSettingsOptionModel
        {
            InternalName = autoUserAdminMethod!.Value,
            Title = autoUserAdminMethod.Value,
            Options =
            [
                new AccountSettingsOptionModel
                {
                    InternalName = "FTP",
                    Title = "FTP"
                },
                new AccountSettingsOptionModel
                {
                    InternalName = "SCIM",
                    Title = "SCIM"
                }
            ]
        };
        autoUserAdminMethod.DataType = SettingDataType.SsList;
        autoUserAdminMethod.InternalValue = JsonConvert.SerializeObject(autoUserAdminVM);

        // Auto-link
        var autoLink = settings.FirstOrDefault(x => x.InternalRef == "ref*ach-to-ind-autolink-signedinuser");
        var linkTypes = Db.Set<REFLinkType>().ToList(x => x.Active && x.Subject1Id == 3 && x.Subject2Id == 2);
        var autoLinkVM = new AccountSettingsOptionModel
        {
            InternalName = autoLink.Value,
            Title = linkTypes.FirstOrDefault(t => t.InternalRef == int.Parse(autoLink.Value))?.Title2,
            Options = linkTypes.Select(t => new AccountSettingsOptionModel
            {
                InternalName = t.InternalRef.ToString(),
                Title = t.Title2
            }).ToList()
        };
        autoLink.InternalValue = JsonConvert.SerializeObject(autoLinkVM);

        // Active ach deactivating
        var accActiveAchDeactivating = settings.FirstOrDefault(x => x.InternalRef == "etl*active-ach-deactivating");
        AccountSettingsOptionModel? deactVM = CoreUtils.EnumToAccountSettingsOptionModel((DeactivateAchievementMode)int.Parse(accActiveAchDeactivating!.InternalValue));
        accActiveAchDeactivating.InternalValue = JsonConvert.SerializeObject(deactVM);

        // Security validation mode mode
        var valMode = settings.FirstOrDefault(x => x.InternalRef == "ref*security-validation-mode");
        AccountSettingsOptionModel? secModeVM = CoreUtils.EnumToAccountSettingsOptionModel((SecurityValidationMode)int.Parse(valMode!.InternalValue));
        valMode.InternalValue = JsonConvert.SerializeObject(secModeVM);


        // Split settings by groups

        // Achievements
        var achItems = settings.Where(s => s.InternalRef.StartsWith("ref*ach-")).ToList();
        // Approvals
        var apprItems = settings.Where(s => s.InternalRef.StartsWith("ref*approve-")).ToList();
        // iOS devices
        var apnsItems = settings.Where(s => s.InternalRef.StartsWith("apns*")).ToList();
        // ETLs
        var etlsItems = settings.Where(s => s.InternalRef.StartsWith("etl*")).ToList();
        // Jobs
        var jobsItems = settings.Where(s => s.InternalRef.StartsWith("job*")).ToList();
        // Resultsgraph
        var rgfxItems = settings.Where(s => s.InternalRef.StartsWith("rgraph*")).ToList();
        // ScimFTP
        var scimItems = settings.Where(s => s.InternalRef.StartsWith("ref*scim-module-")).ToList();
        // Security
        var secuItems = settings.Where(s => s.InternalRef.StartsWith("ref*security-")
            || s.InternalRef == "ref*new-security").ToList();
        // SMTP
        var smtpItems = settings.Where(s => s.InternalRef.StartsWith("ref*sa-email-")).ToList();
        // Sync
        var syncItems = settings.Where(s => s.InternalRef.StartsWith("sync*")).ToList();
        // Msg
        var msgItems = settings.Where(s => s.InternalRef.StartsWith("ref*msg-")).ToList();
        // ITGS
        var itgsItems = settings.Where(s => s.InternalRef.StartsWith("itgs*")).ToList();
        // Help
        var helpItems = settings.Where(s => s.InternalRef.StartsWith("help")).ToList();

        // The rest
        var restItems = settings.Except(achItems)
                                .Except(apprItems)
                                .Except(apnsItems)
                                .Except(etlsItems)
                                .Except(jobsItems)
                                .Except(rgfxItems)
                                .Except(scimItems)
                                .Except(secuItems)
                                .Except(smtpItems)
                                .Except(syncItems)
                                .Except(msgItems)
                                .Except(itgsItems)
                                .Except(helpItems)
                                .ToList();

        // Return model
        return new SystemSettingsModel
        {
            Items = restItems,
            AchsItems = achItems,
            ApprItems = apprItems,
            ApnsItems = apnsItems,
            EtlsItems = etlsItems,
            JobsItems = jobsItems,
            RgfxItems = rgfxItems,
            ScimItems = scimItems,
            SecuItems = secuItems,
            SmtpItems = smtpItems,
            SyncItems = syncItems,
            MsgItems = msgItems,
            ItgsItems = itgsItems,
            HelpItems = helpItems
        };
    }

#pragma warning restore S3776 // Cognitive Complexity of methods should not be too high

    /// <summary>
    /// Get site settings.
    /// </summary>
    /// <returns> Site settings model object.</returns>
    [LogBefore("get site settings (coreSettingsOnly='{coreSettingsOnly}').")]
    public SiteSettingsModel GetSiteSettings(bool coreSettingsOnly = false)
    {
        var model = new SiteSettingsModel
        {
            // Get settings from internal cache if possible
            UseDefaultStatusInAchCreate = Db.Set<REFSetting>().GetSetting<bool>(x => x.AchStatusCreateDefault),
            ShowLinkedItemsInLinkingList = Db.Set<REFSetting>().GetSetting<bool>(x => x.ShowLinkedItems),
            PercentCompleteStep = Db.Set<REFSetting>().GetSetting<int>(x => x.PercentCompleteStep),
            PercentCompleteLabelInList = Db.Set<REFSetting>().GetSetting<bool>(x => x.PercentCompleteLabelInList),
            ShowAchDetailFooter = Db.Set<REFSetting>().GetSetting<bool>(x => x.ShowAchDetailFooter),
            MoveablePopups = Db.Set<REFSetting>().GetSetting<bool>(x => x.MoveablePopups),
            ShowPriorityField = Db.Set<REFSetting>().GetSetting<bool>(x => x.ShowPriorityField),
            PriorityFieldMaxValue = Db.Set<REFSetting>().GetSetting<int>(x => x.PriorityFieldMaxValue),
            EnableDeliverableLabel = Db.Set<REFSetting>().GetSetting<bool>(x => x.EnableDeliverableLabel),
            ForceSyncCustomerData = Db.Set<REFSetting>().GetSetting<bool>(x => x.SyncCustomerDataSync), // Means that it is enabled
            SyncMode = (SynchronizationMode)Db.Set<REFSetting>().GetSetting<int>(x => x.SyncCustomerDataSyncMode), // If above enabled, this mode is enforced
            SyncDataRange = (SynchronizationDataRange)Db.Set<REFSetting>().GetSetting<int>(x => x.SyncCustomerDataSyncRange), // and above mode is enabled
            ApprovePopup = Db.Set<REFSetting>().GetSetting<bool>(x => x.ApprovePopup),
            AdvancedApproveEnabled = Db.Set<REFSetting>().GetSetting<bool>(x => x.AdvancedApproveEnabled),
            NewSecurity = Db.Set<REFSetting>().GetSetting<bool>(x => x.NewSecurity),
            ForceNewUserInterface = Db.Set<REFSetting>().GetSetting<bool>(x => x.ForceNewUserInterface),
            ShowOwnersEffort = Db.Set<REFSetting>().GetSetting<bool>(x => x.AchShowOwnersEffort),
            ShowOwnersIncentive = Db.Set<REFSetting>().GetSetting<bool>(x => x.AchShowOwnersIncentive),
            IntegratedSystems = GetIntegratedSystemsSettings(),
            DeviceTokenTimespanDays = Db.Set<REFSetting>().GetSetting<int>(x => x.DeviceTokenTimespanDays),
            TeamsChatSubscriptionTimespanHours = Db.Set<REFSetting>().GetSetting<int>(x => x.TeamsChatSubscriptionTimespanHours),
            AchievementAlertsEnabled = Db.Set<REFSetting>().GetSetting<bool>(x => x.AchAlertsEnabled),
            AchievementAlertsDetails = Db.Set<REFSetting>().GetSetting<bool>(x => x.AchAlertsDetails),
            HelpSupport = Db.Set<REFSetting>().GetSetting<bool>(x=>x.HelpSupport),
            HelpUserGuide = Db.Set<REFSetting>().GetSetting<bool>(x=>x.HelpUserGuide),
            HelpWhatsNew = Db.Set<REFSetting>().GetSetting<bool>(x=>x.HelpWhatsNew),
            HelpHighlights = Db.Set<REFSetting>().GetSetting<bool>(x=>x.HelpHighlights),
            HelpPrivacyPolicy = Db.Set<REFSetting>().GetSetting<bool>(x=>x.HelpPrivacyPolicy),
            HelpAbout = Db.Set<REFSetting>().GetSetting<bool>(x=>x.HelpAbout),
            HelpGlossary = Db.Set<REFSetting>().GetSetting<bool>(x=>x.HelpGlossary),
            HelpGettingStarted = Db.Set<REFSetting>().GetSetting<bool>(x => x.HelpGettingStarted),
            Security75 = Db.Set<REFSetting>().GetSetting<bool>(x => x.Security75),

            PasswordMinLength = Db.Set<REFSetting>().GetSetting<int>(x => x.AccMinPasswordLength),
            PasswordEnforceComplexity = Db.Set<REFSetting>().GetSetting<bool>(x => x.AccEnforcePasswordComplexity),
            EtlEnable = Db.Set<REFSetting>().GetSetting<bool>(x => x.EtlEnable),
        };

        if (!coreSettingsOnly)
        {
            // default theme with data
            model.DefaultTheme = this.GetDefaultThemeWithData();
        }

        return model;
    }

    /// <summary>
    /// Get the system settings whose internal reference is in the given allow-list.
    /// </summary>
    /// <param name="allowList">Internal references of the settings to read.</param>
    /// <returns>The allowed settings.</returns>
    [LogBefore("get system settings by allow-list.")]
    public ICollection<SystemSettingModel> GetSettings(IEnumerable<string> allowList)
    {
        var refs = allowList?.ToList() ?? new List<string>();
        return Db.Set<REFSetting>()
            .ToList(s => refs.Contains(s.InternalRef))
            .Select(x => x.ToModel()).ToList();
    }

    /// <summary>
    /// Retrieves the integrated systems settings and returns them as an array of integers.
    /// </summary>
    /// <returns>An array of integers representing the integrated systems settings.</returns>
    private int[] GetIntegratedSystemsSettings()
    {
        var integratedSystemsSettings = new List<int>();

        if (Db.Set<REFSetting>().GetSetting<bool>(x => x.DevOpsEnabled))
        {
            integratedSystemsSettings.Add(1); // DevOps
        }

        if (Db.Set<REFSetting>().GetSetting<bool>(x => x.MsProjEnabled))
        {
            integratedSystemsSettings.Add(2); // MS Proj
        }

        if (Db.Set<REFSetting>().GetSetting<bool>(x => x.ServiceNowEnabled))
        {
            integratedSystemsSettings.Add(3); // ServiceNow
        }

        return integratedSystemsSettings.ToArray();
    }

    /// <summary>
    /// Retrieves the default theme with associated data.
    /// </summary>
    /// <returns>The default theme with associated data.</returns>
    [LogBefore("get default theme with data.")]
    public ThemeItemModel? GetDefaultThemeWithData()
    {
        var theme = Db.Set<REFTheme>().FirstOrDefault(t => t.Default && t.Active)
                        ?? Db.Set<REFTheme>().FirstOrDefault();
        return theme?.ToListItemModel(true);
    }


    /// <summary>
    /// Retrieves the default theme with associated data asynchronously.
    /// </summary>
    /// <returns>The default theme with associated data.</returns>
    [LogBefore("get default theme with data asynchronously.")]
    public async Task<ThemeItemModel?> GetDefaultThemeWithDataAsync()
    {
        return await Task.FromResult(GetDefaultThemeWithData());
    }

    /// <summary>
    /// Retrieves all peer access configurations.
    /// </summary>
    /// <returns>An array of peer access configurations.</returns>
    [LogBefore("get peer access list.")]
    public async Task<ICollection<SecPeerAccessItemModel>> GetPeerAccessAsync()
    {
        return (await Db.Set<CORIndToIndAccess>().ToListAsync())
            .Select(x =>
                new SecPeerAccessItemModel
                {
                    Id = x.Id,
                    Ind1Id = x.Ind1Id,
                    Ind2Id = x.Ind2Id,
                    Degree = x.Degree,
                    ManagerId = x.ManagerId,
                    CorrelationName = x.CorrelationName,
                    Reason = x.Reason.ToString(),
                }).ToList();
    }

    /// <summary>
    /// Adds a new peer access configuration.
    /// </summary>
    /// <param name="item">The peer access configuration to be added.</param>
    /// <returns>True if the configuration was successfully added, false otherwise.</returns>
    [LogBefore("add peer access configuration.")]
    public async Task<bool> AddPeerAccessAsync(SecPeerAccessItemModel item)
    {
        await Db.Set<CORIndToIndAccess>().AddAsync(new CORIndToIndAccess
        {
            Ind1Id = item.Ind1Id,
            Ind2Id = item.Ind2Id,
            Degree = item.Degree,
            Reason = ProxyReason.Explicit,
            CorrelationName = string.IsNullOrWhiteSpace(item.CorrelationName) ? null : item.CorrelationName,
        });
        return Db.SaveChanges() > 0;
    }

    /// <summary>
    /// Removes a peer access configuration with the specified ID asynchronously.
    /// </summary>
    /// <param name="id">The ID of the peer access configuration to be removed.</param>
    /// <returns>True if the configuration was successfully removed, false otherwise.</returns>
    [LogBefore("remove peer access configuration #{id}.")]
    public async Task<bool> RemovePeerAccessAsync(int id)
    {
        var item = await Db.Set<CORIndToIndAccess>().FirstOrDefaultAsync(x => x.Id == id);
        if (item != null)
        {
            Db.Set<CORIndToIndAccess>().Remove(item);
            return Db.SaveChanges() > 0;
        }
        return false;
    }

    /// <summary>
    /// Retrieves the proxy items.
    /// </summary>
    /// <returns>A collection of proxy items.</returns>
    [LogBefore("get proxy items list.")]
    public ICollection<ProxyItemModel> GetProxyItems()
    {
        return Db.Set<IndProxy>()
                .Include(x => x.Ind).ThenInclude(ind => ind.ItemType)
                .Include(x => x.ProxyInd).ThenInclude(ind => ind.ItemType)
                .Include(x => x.InheritInd).ThenInclude(ind => ind.ItemType)
                .Where(x => x.Reports != ProxyReportsMode.Auto)
                .ToList().Select(x => x.ToModel()).ToList();
    }

    /// <summary>
    /// Retrieves the proxy items asynchronously.
    /// </summary>
    /// <returns>A collection of proxy items.</returns>
    [LogBefore("get proxy items list asynchronously.")]
    public async Task<ICollection<ProxyItemModel>> GetProxyItemsAsync()
    {
        return await Task.FromResult(GetProxyItems());
    }

    /// <summary>
    /// Retrieves the proxy item with the specified ID.
    /// </summary>
    /// <param name="id">The ID of the proxy item to retrieve.</param>
    /// <returns>The proxy item.</returns>
    [LogBefore("get proxy item #'{id}'.")]
    public ProxyItemModel? ProxyItem(int id)
    {
        var item = Db.Set<IndProxy>()
                .Include(x => x.Ind).ThenInclude(ind => ind.ItemType)
                .Include(x => x.ProxyInd).ThenInclude(ind => ind.ItemType)
                .Include(x => x.InheritInd).ThenInclude(ind => ind.ItemType)
                .FirstOrDefault(x => x.Id == id);
        return item?.ToModel();
    }

    /// <summary>
    /// Retrieves the proxy item with the specified ID asynchronously.
    /// </summary>
    /// <param name="id">The ID of the proxy item to retrieve.</param>
    /// <returns>The proxy item.</returns>
    [LogBefore("get proxy item #'{id}' asynchronously.")]
    public async Task<ProxyItemModel?> ProxyItemAsync(int id)
    {
        return await Task.FromResult(ProxyItem(id));
    }

    /// <summary>
    /// Retrieves the default proxy item.
    /// </summary>
    /// <returns>The default proxy item.</returns>
    [LogBefore("get default proxy item model.")]
    public ProxyItemModel ProxyDefault()
    {
        return new ProxyItemModel
        {
            Reports = ProxyReportsMode.DontInclude
        };
    }

    /// <summary>
    /// Retrieves the default proxy item asynchronously.
    /// </summary>
    /// <returns>The default proxy item.</returns>
    [LogBefore("get default proxy item model asynchronously.")]
    public async Task<ProxyItemModel> ProxyDefaultAsync()
    {
        return await Task.FromResult(ProxyDefault());
    }

    /// <summary>
    /// Creates a proxy for an individual.
    /// </summary>
    /// <param name="item">The proxy item.</param>
    /// <exception cref="AttainException">Thrown when the individual and proxy are the same or the proxy individual is not active.</exception>
    [LogBefore("to create proxy IndId=#'{item?.Ind?.Id}', ProxyIndId=#'{item?.ProxyInd?.Id}', Reports='{item?.Reports.ToString()}'.")]
    public void CreateProxy(ProxyItemModel item)
    {
        var ind = item.Ind!.Id;
        var proxy = item.ProxyInd!.Id;
        bool autoReport = (item.Reports == ProxyReportsMode.Include);

        var proxyItem = Db.Set<IndProxy>()
                        .FirstOrDefault(x => (x.IndId == ind && x.ProxyIndId == proxy));

        if (ind == proxy)
        {
            throw new AttainException("Individual and Proxy cannot be the same.");
        }

        var indItem = Db.Set<CORInd>().FirstOrDefault(x => x.Id == ind);
        var proxyItemInd = Db.Set<CORInd>().Include(x => x.Status)
                        .FirstOrDefault(x => x.Id == proxy);

        if (proxyItemInd!.Status.Open == false)
        {
            throw new AttainException("Proxy individual is not active.");
        }

        if (proxyItem == null)
        {
            //if proxy does not exist, create it and completely ignore "inherit".
            Db.Set<IndProxy>().Add(new IndProxy
            {
                IndId = ind,
                ProxyIndId = proxy,
                Reports = autoReport ? ProxyReportsMode.Include : ProxyReportsMode.DontInclude
            });
        }
        else
        {
            proxyItem.Reports = autoReport ? ProxyReportsMode.Include : ProxyReportsMode.DontInclude;
        }

        Db.SaveChanges();
    }

    /// <summary>
    /// Creates a proxy configuration asynchronously.
    /// </summary>
    /// <param name="item">The proxy item.</param>
    /// <exception cref="AttainException">Thrown when the individual and proxy are the same or the proxy individual is not active.</exception>
    [LogBefore("create proxy configuration asynchronously.")]
    public async Task CreateProxyAsync(ProxyItemModel item)
    {
        await Task.Run(() => CreateProxy(item));
    }

    /// <summary>
    /// Removes a proxy configuration.
    /// </summary>
    /// <param name="id">The ID of the proxy configuration to remove.</param>
    [LogBefore("remove proxy configuration #'{id}'.")]
    public void RemoveProxy(int id)
    {
        var item = Db.Set<IndProxy>().FirstOrDefault(x => x.Id == id);
        if (item != null)
        {
            Db.Set<IndProxy>().Remove(item);
            Db.SaveChanges();
        }

    }

    /// <summary>
    /// Removes a proxy configuration asynchronously.
    /// </summary>
    /// <param name="id">The ID of the proxy configuration to remove.</param>
    [LogBefore("remove proxy configuration #'{id}' asynchronously.")]
    public async Task RemoveProxyAsync(int id)
    {
        await Task.Run(() => RemoveProxy(id));
    }

    /// <summary>
    /// Sets the value of a specific setting for an item type.
    /// </summary>
    /// <param name="id">The ID of the item type.</param>
    /// <param name="setting">The setting to set.</param>
    /// <param name="value">The value to set the setting to.</param>
    /// <exception cref="AttainException">Thrown when the item type is not found or the setting or value is incorrect.</exception>
    [LogBefore("set item type #{id} setting '{setting}' to '{value}'.")]
    public void SetItemTypeSetting(int id, string setting, int value)
    {
        var model = Db.Set<REFType>().SingleOrDefault(x => x.Id == id);

        if (model == null)
        {
            throw new AttainException("Item type not found.");
        }

        switch (setting)
        {
            case "deliverable":
                if (value.In(0, 1, 2))
                {
                    model.DeliverableOption = value;
                }
                else
                {
                    throw new AttainException("Incorrect setting value.");
                }
                break;
            case "target":
                if (value.In(0, 1, 2))
                {
                    model.TargetOption = value;
                }
                else
                {
                    throw new AttainException("Incorrect setting value.");
                }
                break;
            case "indicator":
                if (value.In(0, 2))
                {
                    model.IndicatorOption = value;
                }
                else
                {
                    throw new AttainException("Incorrect setting value.");
                }
                break;
            default:
                throw new AttainException("Unknown setting name.");
        }

        Db.SaveChanges();
    }

    /// <summary>
    /// Sets the setting of an item type asynchronously.
    /// </summary>
    /// <param name="id">The ID of the item type.</param>
    /// <param name="setting">The setting to be set.</param>
    /// <param name="value">The value to set for the setting.</param>
    [LogBefore("set item type #{id} setting '{setting}' to '{value}' asynchronously.")]
    public async Task SetItemTypeSettingAsync(int id, string setting, int value)
    {
        await Task.Run(() => SetItemTypeSetting(id, setting, value));
    }

    /// <summary>
    /// Retrieves a list of support tickets.
    /// </summary>
    /// <param name="skip">The number of tickets to skip.</param>
    /// <param name="take">The number of tickets to take.</param>
    /// <returns>A collection of support ticket item models.</returns>
    [LogBefore("get support tickets list (skip='{skip}', take='{take}').")]
    public ICollection<SupportTicketItemModel> GetTicketLists(int skip, int take)
    {
        AccountContext.Service.ValidateFeature((int)FeatureType.SiteManagementEnabled);
        return Db.Set<CORSupport>().Include(x => x.Status).OrderByDescending(x => x.CreatedAt).Skip(skip).Take(take).ToList().Select(t => t.ToModel()).ToList();
    }

    /// <summary>
    /// Retrieves a list of support tickets asynchronously.
    /// </summary>
    /// <param name="skip">The number of tickets to skip.</param>
    /// <param name="take">The number of tickets to take.</param>
    /// <returns>A collection of support ticket item models.</returns>
    [LogBefore("get support tickets list (skip='{skip}', take='{take}') asynchronously.")]
    public async Task<ICollection<SupportTicketItemModel>> GetTicketListsAsync(int skip, int take)
    {
        return await Task.FromResult(GetTicketLists(skip, take));
    }
    /// <summary>
    /// Updates the scheduler for rule actions.
    /// </summary>
    [LogBefore("update rule actions scheduler.")]
    public void UpdateRuleActionsScheduler()
    {
        Jobs.ScheduleRuleActionsAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Updates the scheduler for rule actions asynchronously.
    /// </summary>
    [LogBefore("update rule actions scheduler asynchronously.")]
    public async Task UpdateRuleActionsSchedulerAsync()
    {
        await Task.Run(() => UpdateRuleActionsScheduler());
    }

    [LogBefore("recreate entire proxy configuration.")]
    public void RecreateEntireProxy()
    {
        if (AccountContext.Service.HasFeature((int)FeatureType.SiteManagementEnabled))
        {
            Utility.Individuals.RecreateEntireProxy(DateTime.MinValue);
        }
    }

    [LogBefore("recreate entire proxy configuration asynchronously.")]
    public async Task RecreateEntireProxyAsync() {
        await Task.Run(() => RecreateEntireProxy());
    }

    [LogBefore("remove automatic proxy configurations.")]
    public void RemoveAutoProxy()
    {
        if (AccountContext.Service.HasFeature((int)FeatureType.SiteManagementEnabled))
        {
            Db.Set<IndProxy>().RemoveMany(x => x.Reports == ProxyReportsMode.Auto); //remove all auto-assigned ones to avoid duplicants.
            Db.SaveChanges();
        }

    }
    [LogBefore("remove automatic proxy configurations asynchronously.")]
    public async Task RemoveAutoProxyAsync()
    {
        await Task.Run(() => RemoveAutoProxy());
    }

    /// <summary>
    /// Get account settings.
    /// </summary>
    /// <returns>List of settings.</returns>
    [LogBefore("get account settings (newUI='{newUI}').")]
    public ICollection<AccountDefaultSettingModel> GetAccountSettings(bool newUI = false)
    {
        var accContext = AccountContext.Current;

        // Converting db records with actual values but missing options
        ICollection<AccountDefaultSettingModel>? settings = this.ValidateForUserDisplay(Db.Set<AccountDefaultSetting>().ToList().Select(x =>
            x.ToModel()).ToList(), newUI);

        // Other settings
        var accountSettings = Db.Set<AccountSetting>()
            .Where(x => x.AccountId == accContext.Id).ToList().Select(x => x.ToModel2()).ToList();

        // Legacy settings
        // First, take value from new favorites (ref_favorites), if values are set, they override all
        // Then take from old favorites (ref_favorites_old)
        bool isNewSecurity = Db.Set<REFSetting>().GetSetting<bool>(x => x.NewSecurity);
        var layoutFavorite = Db.Set<REFFavorite>().Where(f => f.Category == "Achievements").ToList();
        var layoutFavoriteOld = Db.Set<REFFavoriteOld>().Where(f => f.Section == "Achievements").ToList();

        foreach (var set in settings.Where(x => x.InternalRef.StartsWith("ach*fav-default-")))
        {
            string? defaultFavoriteRef = isNewSecurity && (set.InternalRef.EndsWith("-list") || set.InternalRef.EndsWith("-preview") || set.InternalRef.EndsWith("-network")) ?
                                            layoutFavorite.FirstOrDefault(f => f.Default)?.InternalRef :
                                            layoutFavoriteOld.FirstOrDefault(IsDefaultForLayout(set.InternalRef))?.InternalRef;
            if (defaultFavoriteRef != null)
            {
                set.Value = defaultFavoriteRef;
            }
        }

        // Setting names in the list
        List<string> settingNames = settings.Select(x => x.InternalRef).ToList();

        // Get values from db row set options account settings
        foreach (var accSetting in accountSettings.Where(x => settingNames.Contains(x.InternalRef)))
        {
            settings.FirstOrDefault(x => x.InternalRef == accSetting.InternalRef)!.Value = accSetting.Value;
        }

        settings = Utility.Individuals.ProcessSettings(settings).ToList();

        // MFA code request must be the last
        var mfaAccountSetting = GetMfaAccountSetting();
        if (mfaAccountSetting != null)
        {
            settings.Add(mfaAccountSetting);
        }

        return settings;
    }

    private AccountDefaultSettingModel? GetMfaAccountSetting()
    {
        AccountDefaultSettingModel? result = null;
        var acc = AccountContext.Service.Get();
        var isEnabled = Db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaEnabled);
        var isAdminOnly = Db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaAdminOnly);
        var isEnabledForUser = isAdminOnly ? acc.IsAdmin : true;
        var isAppEnabled = Db.Set<REFSetting>().GetSetting<bool>(x => x.AuthMfaAppEnabled);

        if (isEnabled && isEnabledForUser && isAppEnabled)
        {
            int timeout = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAppCodeTimeout);
            int algorithm = Db.Set<REFSetting>().GetSetting<int>(x => x.AuthMfaAlgorithm);
            string algorithmName = ((OneTimePasswordAuthAlgorithm)algorithm).ToString();

            var dataObj = new
            {
                IsConfigured = true,
                AlgorithmName = algorithmName,
                Algorithm = algorithm,
                Timeout = timeout,
                Note = (algorithm == 0) && (timeout == 30)
                    ? ""
                    : "NOTE: The Microsoft's & Google's Authenticator apps currently support only SHA1 algorithm with 30 seconds code expire time. "
                        + $"Please use an application that support {algorithmName} cipher and {timeout} seconds code expire time."
            };
            result = new AccountDefaultSettingModel
            {
                InternalRef = "ath*mfa-qr-code",
                Category = "Multi-Factor Authentication",
                Title = "Configure an Authenticator App",
                Label = "QR Code",
                Order = 1001,
                DataType = SettingDataType.Custom,
                Value = JsonConvert.SerializeObject(dataObj),
                Options = new List<AccountSettingsOptionModel>()
            };
        }

        return result;
    }

    /// <summary>
    /// Get account settings.
    /// </summary>
    /// <returns>List of settings.</returns>
    [LogBefore("get account settings (newUI='{newUI}') asynchronously.")]
    public async Task<ICollection<AccountDefaultSettingModel>> GetAccountSettingsAsync(bool newUI = false)
    {
        return await Task.FromResult(GetAccountSettings(newUI));
    }

    /// <summary>
    /// Get account setting defaults.
    /// </summary>
    /// <returns>List of account settings.</returns>
    [LogBefore("get account setting defaults.")]
    public ICollection<AccountDefaultSettingModel> GetAccountSettingDefaults()
    {
        // Items with actual data
        var settings = Db.Set<AccountDefaultSetting>().ToList().Select(x => x.ToModel()).ToList();

        // Don't show settings that are not used
        return Utility.Individuals.ProcessSettings(settings).Where(x =>
            x.InternalRef != "general*default-ach-favorite"
            && x.InternalRef != "general*show-inactive-ind"
            && x.InternalRef != "ach*fav-keep-filters"
            && !x.InternalRef.StartsWith("ach*fav-")
            && x.InternalRef != "rgraph*layout-mode"
            && x.InternalRef != "security*peer-view-access"
            && x.InternalRef != "security*peer-view-access-includes"
            && x.InternalRef != "security*peer-view-access-excludes"
            && x.InternalRef != "general*new-ui"
            ).ToList();
    }

    /// <summary>
    /// Validates the account default settings for user display.
    /// </summary>
    /// <param name="settings">The collection of account default settings.</param>
    /// <param name="newUI">A flag indicating whether the new user interface is enabled.</param>
    /// <returns>The validated collection of account default settings.</returns>
    private ICollection<AccountDefaultSettingModel> ValidateForUserDisplay(ICollection<AccountDefaultSettingModel> settings, bool newUI)
    {
        bool forcedCustomerSync = Db.Set<REFSetting>().GetSetting<bool>(c => c.SyncCustomerDataSync);
        bool isSyncRestricted = !AccountContext.Service.HasFeatureActually((int)FeatureType.CustomerDataSynchronization);

        if (forcedCustomerSync || isSyncRestricted)
        {
            settings = settings.Where(x => !x.InternalRef.StartsWith("sync*customer-data-sync")).ToList();
        }

        var acc = AccountContext.Service.Get();
        int indId = acc.IndividualId;
        bool showInactiveInds = Utility.Individuals.GetSetting<bool>("general*show-inactive-ind");
        bool allowNewApprovalCheck = Db.Set<REFSetting>().GetSetting<bool>(x => x.ApprovePopup);
        bool hasIndChildren = Db.Set<CORIndToInd>().Where(x => x.ParentId == indId && (showInactiveInds || x.Child.Status.Open)).Count() > 0;
        bool isAdmin = acc.IsAdmin;

        if (!(hasIndChildren || isAdmin) || !allowNewApprovalCheck)
        {
            settings = settings.Where(x => x.InternalRef != "general*approve-popup").ToList();
        }

        // validate description id achievement detail

        if (!Db.Set<REFSetting>().GetSetting<bool>(x => x.ShowSettingForDescriptionUnderTitleInDetail))
        {
            settings = settings.Where(x => !x.InternalRef.StartsWith("achdetail*description-under-title")).ToList();
        }

        bool hasInactive = AccountContext.Service.HasFeatureActually((int)FeatureType.InactiveIndividualsDefaultOff);
        bool isJustinMind = AccountContext.Service.HasFeatureActually((int)FeatureType.InactiveIndividualsDefaultOn);

        if (!hasInactive && !isJustinMind)
        {
            settings = settings.Where(x => x.InternalRef != "general*show-inactive-ind").ToList();
        }
        else
        {
            var inactiveInds = settings.FirstOrDefault(x => x.InternalRef == "general*show-inactive-ind");
            if (inactiveInds != null)
            {
                inactiveInds.Value = isJustinMind ? "1" : "0";
            }
        }

        if (!(AccountContext.Service.HasFeatureActually((int)FeatureType.AlphaReleaseMode) || AccountContext.Service.HasFeatureActually((int)FeatureType.BetaReleaseMode)))
        {
            settings = settings.Where(x => x.InternalRef != "general*release-mode").ToList();
        }

        if (newUI)
        {
            if (!AccountContext.Service.HasFeatureActually((int)FeatureType.Reports))
            {
                settings = settings.Where(x => x.InternalRef != "general*show-deleted-ach").ToList();
            }

            if (!AccountContext.Service.HasFeatureActually((int)FeatureType.LayoutList))
            {
                settings = settings.Where(x => x.InternalRef != "ach*fav-default-list").ToList();
            }

            if (!AccountContext.Service.HasFeatureActually((int)FeatureType.LayoutItem))
            {
                settings = settings.Where(x => x.InternalRef != "ach*fav-default-preview").ToList();
            }

            if (!AccountContext.Service.HasFeatureActually((int)FeatureType.LayoutNetwork))
            {
                settings = settings.Where(x => x.InternalRef != "ach*fav-default-network").ToList();
            }

            if (!AccountContext.Service.HasFeatureActually((int)FeatureType.LayoutNested))
            {
                settings = settings.Where(x => x.InternalRef != "ach*fav-default-nested").ToList();
            }

            if (!AccountContext.Service.HasFeatureActually((int)FeatureType.LayoutGraphical))
            {
                settings = settings.Where(x => x.InternalRef != "ach*fav-default-graphical").ToList();
            }

            if (!AccountContext.Service.HasFeatureActually((int)FeatureType.LayoutXMatrix))
            {
                settings = settings.Where(x => x.InternalRef != "ach*fav-default-matrix").ToList();
            }

            settings = settings.Where(x => x.InternalRef != "weekly-email*template" && x.InternalRef != "achdetail*description-under-title").ToList();
        }
        else
        {
            settings = settings.Where(x => x.InternalRef != "ach*fav-keep-filters" && !x.InternalRef.StartsWith("ach*fav-")).ToList();
        }

        // Don't show user settings that are not used
        settings = settings.Where(x =>
            x.InternalRef != "general*default-ach-favorite"
            && x.InternalRef != "ach*fav-keep-filters"
            && x.InternalRef != "nested*layout-mode"
            && x.InternalRef != "rgraph*layout-mode"
            && x.InternalRef != "security*peer-view-access"
            && x.InternalRef != "security*peer-view-access-includes"
            && x.InternalRef != "security*peer-view-access-excludes"
            && x.InternalRef != "general*new-ui"
            ).ToList();

        return settings;
    }

    /// <summary>
    /// Get account setting defaults.
    /// </summary>
    /// <returns>List of account settings.</returns>
    [LogBefore("get account setting defaults asynchronously.")]
    public async Task<ICollection<AccountDefaultSettingModel>> GetAccountSettingDefaultsAsync()
    {
        return await Task.FromResult(GetAccountSettingDefaults());
    }

    /// <summary>
    /// Gets the delegate that checks if a favorite is the default for a specific layout.
    /// </summary>
    /// <param name="layout">The layout to check.</param>
    /// <returns>The delegate that checks if a favorite is the default for the specified layout.</returns>
    private Func<REFFavoriteOld, bool> IsDefaultForLayout(string layout)
    {
        return layout switch
        {
            _ when layout == "ach*fav-default-nested" => f => f.NestedDefault,
            _ when layout == "ach*fav-default-graphical" => f => f.RgraphDefault,
            _ when layout == "ach*fav-default-matrix" => f => f.MatrixDefault,
            _ when layout == "ach*fav-default-link" => f => f.LinkDefault,
            _ => f => f.Default,
        };
    }

    /// <summary>
    /// Get accounts authentication data.
    /// </summary>
    /// <returns>Accounts ids, names, lockout starting times.</returns>
    [LogBefore("get accounts authentication data.")]
    public ICollection<AccountAuthModel> GetAccountsAuthenticationData()
    {
        // Check feature
        AccountContext.Service.ValidateFeature((int)FeatureType.SiteManagementEnabled);

        int failedSignInlockoutDuration = Db.Set<REFSetting>().GetSetting<int>(x => x.AccFailedSignInLockoutDuration);

        return Db.Set<CORAccount>().Where(x => x.LockoutStartTime != null || x.PermanentLockout).Select(x => new
        {
            Id = x.Id,
            Login = x.Login,
            LockoutStartTime = x.LockoutStartTime,
            PermanentLockout = x.PermanentLockout
        }).ToList().Select(x => new AccountAuthModel
        {
            AccId = x.Id,
            AccName = x.Login,
            LockoutStartTime = x.LockoutStartTime,
            LockoutEndTime = x.LockoutStartTime == null ? null : x.LockoutStartTime.Value.AddMinutes(failedSignInlockoutDuration),
            PermanentLockout = x.PermanentLockout
        }).ToList();
    }

    /// <summary>
    /// Get accounts authentication data.
    /// </summary>
    /// <returns>Accounts ids, names, lockout starting times.</returns>
    [LogBefore("get accounts authentication data asynchronously.")]
    public async Task<ICollection<AccountAuthModel>> GetAccountsAuthenticationDataAsync()
    {
        return await Task.FromResult(GetAccountsAuthenticationData());
    }

    /// <summary>
    /// Unlock account.
    /// </summary>
    /// <param name="id">Account id.</param>
    [LogBefore("unlock account #'{id}'.")]
    public void UnlockAccount(int id)
    {
        // Check feature
        AccountContext.Service.ValidateFeature((int)FeatureType.SiteManagementEnabled);

        var account = Db.Set<CORAccount>().Single(x => x.Id == id);

        account.LockoutStartTime = null;
        account.PermanentLockout = false;
        account.FailedSignInAttemptTime = null;
        account.FailedSignInAttempts = 0;

        Db.SaveChanges();
    }

    /// <summary>
    /// Unlock account.
    /// </summary>
    /// <param name="id">Account id.</param>
    [LogBefore("unlock account #'{id}' asynchronously.")]
    public async Task UnlockAccountAsync(int id) {
        await Task.Run(() => UnlockAccount(id));
    }

    /// <summary>
    /// Retrieves a collection of sort options.
    /// </summary>
    /// <param name="includeDisabled">Specifies whether to include disabled sort options.</param>
    /// <param name="types">Specifies the types of sort options to retrieve.</param>
    /// <returns>A collection of sort options.</returns>
    public async Task<ICollection<SortOptionItemModel>> GetSortOptionsAsync(bool includeDisabled = false, string types = "ach")
    {
        return await Task.Run(() => GetSortOptions(includeDisabled, types));
    }

    /// <summary>
    /// Gets the sort options.
    /// </summary>
    /// <param name="includeDisabled">If set to true, includes disabled sort options.</param>
    /// <param name="types">The types of sort options to include.</param>
    /// <returns>The collection of sort options.</returns>
    public ICollection<SortOptionItemModel> GetSortOptions(bool includeDisabled = false, string types = "ach")
    {
        int accId = AccountContext.Current.Id;
        return Cache.Get(accId, $"sort-options-{types}-{includeDisabled}", () =>
        {
            var query = Db.Set<REFSort>().AsQueryable();

            if (!includeDisabled)
            {
                query = query.Where(x => x.Active);
            }

            if (!string.IsNullOrEmpty(types))
            {
                var subjects = Db.Set<SECSubject>()
                    .Where(s => types.Contains(s.InternalRef))
                    .Select(s => s.Id)
                    .ToList();

                if (subjects.Any())
                {
                    query = query.Where(x => subjects.Contains(x.SubjectId));
                }
            }

            query = query.OrderBy(x => x.Order);

            var mappedQuery = query.Select(x => new SortOptionItemModel
            {
                Id = x.Id,
                Title = x.Title,
                InternalRef = x.InternalRef,
                Active = x.Active,
                Default = x.Default,
                Order = x.Order,
                SubjectId = x.SubjectId
            });

            return mappedQuery.ToList();
        });
    }

    /// <summary>
    /// Updates the enabled status of a sort option.
    /// </summary>
    /// <param name="id">The ID of the sort option.</param>
    /// <param name="enabled">When to enable the sort option.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    [LogBefore("set sort #{id} to enabled '{enabled}'")]
    public async Task SetSortEnabledAsync(int id, bool enabled)
    {
        await Task.Run(() => SetSortEnabled(id, enabled));
    }

    /// <summary>
    /// Updates the enabled status of a sort option.
    /// </summary>
    /// <param name="id">The ID of the sort option.</param>
    /// <param name="enabled">When to enable the sort option.</param>
    [LogBefore("set sort #{id} to enabled '{enabled}'")]
    public void SetSortEnabled(int id, bool enabled)
    {
        var sort = Db.Set<REFSort>().FirstOrDefault(x => x.Id == id);
        if (sort == null)
        {
            throw new InvalidOperationException($"Sort option #{id} not found");
        }

        sort.Active = enabled;
        Db.Set<REFSort>().Update(sort);
        Db.SaveChanges();
        EvictSortOptionsCache();
    }

    /// <summary>
    /// Sets the default sort option asynchronously.
    /// </summary>
    /// <param name="id">The ID of the sort option.</param>
    /// <param name="default">Indicates whether the sort option is default.</param>
    [LogBefore("set sort #{id} to default '{@default}'")]
    public async Task SetSortDefaultAsync(int id, bool @default)
    {
        await Task.Run(() => SetSortDefault(id, @default));
    }

    /// <summary>
    /// Sets the default sort option asynchronously.
    /// </summary>
    /// <param name="id">The ID of the sort option.</param>
    /// <param name="default">Indicates whether the sort option is default.</param>
    [LogBefore("set sort #{id} to default '{@default}'")]
    public void SetSortDefault(int id, bool @default)
    {
        var sort = Db.Set<REFSort>().FirstOrDefault(x => x.Id == id);
        if (sort == null)
        {
            throw new InvalidOperationException($"Sort option #{id} not found");
        }

        // Update the default option
        sort.Default = @default;
        if (@default == true)
        {
            // remove default flag for all other sorts
            var otherSorts = Db.Set<REFSort>().Where(x => x.SubjectId == sort.SubjectId && x.Id != sort.Id).ToList();
            otherSorts.ForEach(x => x.Default = false);
            Db.Set<REFSort>().UpdateRange(otherSorts);
        }

        Db.Set<REFSort>().Update(sort);
        Db.SaveChanges();
        EvictSortOptionsCache();
    }

    /// <summary>
    /// Sets the value of a specific field in a sort option asynchronously.
    /// </summary>
    /// <param name="id">The ID of the sort option.</param>
    /// <param name="field">The field to update.</param>
    /// <param name="value">The new value for the field.</param>
    /// <returns>True if the update is successful, false otherwise.</returns>
    [LogBefore("update sort #{id} field '{field}'")]
    public async Task<bool> SetSortFieldAsync(int id, string field, string value)
    {
        return await Task.Run(() => SetSortField(id, field, value));
    }

    /// <summary>
    /// Sets the value of a specific field in a sort option.
    /// </summary>
    /// <param name="id">The ID of the sort option.</param>
    /// <param name="field">The field to update.</param>
    /// <param name="value">The new value for the field.</param>
    /// <returns>True if the update is successful, false otherwise.</returns>
    [LogBefore("update sort #{id} field '{field}'")]
    public bool SetSortField(int id, string field, string value)
    {
        var sort = Db.Set<REFSort>().FirstOrDefault(x => x.Id == id);
        if (sort == null)
        {
            throw new InvalidOperationException($"Sort option #{id} not found");
        }

        switch (field.ToLowerInvariant())
        {
            case "title":
                sort.Title = value;
                break;
            case "order":
                    if(int.TryParse(value, out int orderValue)) {
                        sort.Order = orderValue;
                    } else {
                        throw new InvalidOperationException($"Invalid order value: {value}");
                    }
                    break;
            case "active":
                sort.Active = bool.Parse(value);
                break;
            case "default":
                SetSortDefault(id, bool.Parse(value));
                return true;
            default:
                throw new InvalidOperationException($"Unknown field name: {field}");
        }
        Db.Set<REFSort>().Update(sort);
        Db.SaveChanges();
        EvictSortOptionsCache();
        return true;
    }

    /// <summary>
    /// Evicts the sort options cache for all data types and enabled states.
    /// </summary>
    /// <remarks>
    /// This method removes cached sort options for the following data types: ach, ind, org, and all.
    /// It evicts both the enabled and disabled states for each data type.
    /// This ensures that the next time the cache is accessed, the sort options will be retrieved from the database.
    /// 
    /// The cache is also cleared for filters
    /// </remarks>
    private void EvictSortOptionsCache()
    {
        foreach (var type in new[] { "ach", "ind", "org", "all" })
        {
            Cache.Purge($"sort-options-{type}-True");
            Cache.Purge($"sort-options-{type}-False");
        }

        // Also clear cache for filters
        foreach (string scope in Enum.GetNames(typeof(FavoriteScope)))
        {
            try
            {
                Cache.Evict("filter-options-ach-" + scope);
            }
            catch
            {
                // ignored
            }

            try
            {
                Cache.Evict("filter-options-ind-" + scope);
            }
            catch
            {
                // ignored
            }
        }
    }

    [LogBefore("get account settings")]
    public AccountSettingsModel GetAccountSettings()
    {
        var sw = new Stopwatch();
        sw.Start();
        string msg = "";
        var accContext = AccountContext.Current;
        msg += $"GetSettings[Account]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();

        var settings = Db.Set<AccountSetting>().Where(x => x.AccountId == accContext.Id).ToList();
        msg += $"GetSettings[Db]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();

        var model = settings.ToModel(Db, Log, AccountContext.Service);
        msg += $"GetSettings[E2M]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();

        model.ProxyAccess = Utility.Accounts.HasAccessibleProxies();
        msg += $"GetSettings[Proxy]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();

        if (!AccountContext.Service.HasFeatureActually((int)FeatureType.InactiveIndividualsDefaultOff) && !AccountContext.Service.HasFeatureActually((int)FeatureType.InactiveIndividualsDefaultOn))
        {
            model.ShowInactiveIndividuals = false;
        }

        if (!Db.Set<REFSetting>().GetSetting<bool>(x => x.ApprovePopup))
        {
            model.UseApprovePopup = false;
        }

        if (!Db.Set<REFSetting>().GetSetting<bool>(x => x.ShowSettingForDescriptionUnderTitleInDetail))
        {
            model.ShowDescriptionUnderTitleInDetail = false;
        }

        if (Db.Set<REFSetting>().GetSetting<bool>(x => x.SyncCustomerDataSync))
        {
            model.SyncMode = (SynchronizationMode)Db.Set<REFSetting>().GetSetting<int>(x => x.SyncCustomerDataSyncMode);
            model.SyncDataRange = (SynchronizationDataRange)Db.Set<REFSetting>().GetSetting<int>(x => x.SyncCustomerDataSyncRange);
        }
        else
        {
            var features = Cache.Get(accContext.Id, "features-for-account", () => Utility.Licenses.GetFeaturesForCurrentAccount());
            if (features?.Contains(FeatureType.CustomerDataSynchronization) == false)
            {
                model.SyncMode = SynchronizationMode.Manual; // Enforce if the limited feature is not available
            }
        }

        msg += $"GetSettings[Sync]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();
        Log.Info(msg);

        return model;
    }

    /// <summary>
    /// Updates account setting.
    /// </summary>
    /// <param name="setting">Account setting model object.</param>
    /// <returns>Account setting model object.</returns>
    [LogBefore("update account setting '{setting.SettingInternalName}' to '{setting.SelectedOptionInternalName}'.")]
    public AccountSettingUpdateModel UpdateAccountSettings(AccountSettingUpdateModel setting)
    {
        var acc = AccountContext.Service.Get();

        var item = Db.Set<AccountSetting>().FirstOrDefault(x => x.AccountId == acc.Id && x.InternalRef == setting.SettingInternalName);
        if (item != null)
        {
            item.Value = setting.SelectedOptionInternalName;
        }
        else
        {
            var accDefault = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == setting.SettingInternalName);

            Db.Set<AccountSetting>().Add(new AccountSetting
            {
                AccountId = acc.Id,
                InternalRef = setting.SettingInternalName,
                Value = setting.SelectedOptionInternalName,
                Default = accDefault
            });
        }

        Db.SaveChanges();

        if (acc.IndividualId > 0 && (setting.SettingInternalName == "general*show-deleted-ach" || setting.SettingInternalName == "general*show-inactive-ind"))
        {
            Utility.Notifications.UpdatePendingApprovalNotificationByIndividual(acc.IndividualId);
        }

        if (setting.SettingInternalName == "general*show-inactive-ind")
        {
            Cache.Evict("filter-options-ind-" + FavoriteScope.Undefined);
        }

        if (setting.SettingInternalName.StartsWith("ach*fav-default-"))
        {
            string scope = setting.SettingInternalName.Replace("ach*fav-default-", "");
            Cache.Evict("filter-options-ach-" + scope);
        }

        return setting;
    }

    /// <summary>
    /// Updates account setting.
    /// </summary>
    /// <param name="setting">Account setting model object.</param>
    /// <returns>Account setting model object.</returns>
    [LogBefore("update account setting '{setting.SettingInternalName}' to '{setting.SelectedOptionInternalName}' asynchronously.")]
    public async Task<AccountSettingUpdateModel> UpdateAccountSettingsAsync(AccountSettingUpdateModel setting)
    {
        return await Task.FromResult(UpdateAccountSettings(setting));
    }

    /// <summary>
    /// Get authentication settings.
    /// </summary>
    /// <returns> Authentication settings</returns>
    [LogBefore("get authentication settings.")]
    public AuthSettingsModel GetAuthSettings()
    {
        var settings = Db.Set<REFSetting>().Where(s => s.InternalRef.StartsWith("acc*") || s.InternalRef.StartsWith("auth*mfa-")).ToList();
        var authItemsFromConfigs = GetAuthItemsFromConfiguration();

        // Regular settings
        var enforceItems = settings.Where(s => s.InternalRef.StartsWith("acc*")).Select(x => x.ToModel()).ToList();
        // Mfa settings
        var mfaItems = settings.Where(s => s.InternalRef.StartsWith("auth*mfa-")).Select(x => x.ToModel()).ToList();

        // Signin expiration
        var signInExpiration = enforceItems.FirstOrDefault(x => x.InternalRef == "acc*enforce-signin-expiration");
        if (signInExpiration != null)
        {
            AccountSettingsOptionModel? signInExpirationValues = Attain.Contract.Misc.CoreUtils.SignInExpirationToAccountSettingsOptionModel(signInExpiration.Value);
            signInExpiration.InternalValue = JsonConvert.SerializeObject(signInExpirationValues);
        }

        // Algorithm
        var mfaAlgorithm = mfaItems.FirstOrDefault(x => x.InternalRef == "auth*mfa-algorithm");
        if (mfaAlgorithm != null)
        {
            AccountSettingsOptionModel? mfaAlgorithmValues = CoreUtils.EnumToAccountSettingsOptionModel((OneTimePasswordAuthAlgorithm)int.Parse(mfaAlgorithm.InternalValue));
            mfaAlgorithm.InternalValue = JsonConvert.SerializeObject(mfaAlgorithmValues);
        }

        return new AuthSettingsModel
        {
            AuthItems = authItemsFromConfigs,
            EnforceItems = enforceItems,
            MfaItems = mfaItems
        };
    }

    private List<SystemSettingModel> GetAuthItemsFromConfiguration()
    {
        // Get auth settings
        var authSettings = this.AttainSettings.Authentication;

        // Regular settings
        string authMethodText = (authSettings?.SingleSignOn == true) ? ((authSettings?.UseAdfs == true) ? "ADFS" : "Azure AD") : "SQL";
        List<SystemSettingModel> authItemsFromConfigs = [new SystemSettingModel {
            Id = 1,
            InternalRef = "auth*method",
            Title = "Authentication method",
            Value = authMethodText,
            InternalValue = authMethodText,
            DataType = SettingDataType.String,
        }];

        if (authMethodText != "SQL") {
            authItemsFromConfigs.Add(new SystemSettingModel
            {
                Id = 2,
                InternalRef = "auth*metadata-url",
                Title = "Metadata URL",
                Value = authSettings?.Adfs?.MetadataUrl ?? "",
                InternalValue = authSettings?.Adfs?.MetadataUrl ?? "",
                DataType = SettingDataType.String
            });
            authItemsFromConfigs.Add(new SystemSettingModel
            {
                Id = 3,
                InternalRef = "auth*realm",
                Title = "Realm",
                Value = authSettings?.Adfs?.Realm ?? "",
                InternalValue = authSettings?.Adfs?.Realm ?? "",
                DataType = SettingDataType.String
            });
            authItemsFromConfigs.Add(new SystemSettingModel
            {
                Id = 4,
                InternalRef = "auth*single-sign-on",
                Title = "Single Sign-On",
                Value = (authSettings?.SingleSignOn ?? false).ToString(),
                InternalValue = (authSettings?.SingleSignOn ?? false).ToString(),
                DataType = SettingDataType.String
            });
            authItemsFromConfigs.Add(new SystemSettingModel
            {
                Id = 5,
                InternalRef = "auth*sso-and-sql-signin",
                Title = "SSO and SQL Sign-In",
                Value = (authSettings?.SSOAndSQLSignIn ?? false).ToString(),
                InternalValue = (authSettings?.SSOAndSQLSignIn ?? false).ToString(),
                DataType = SettingDataType.String
            });
            if (!string.IsNullOrEmpty(authSettings?.AzureAd?.Authority))
            {
                authItemsFromConfigs.Add(new SystemSettingModel
                {
                    Id = 6,
                    InternalRef = "auth*aad-tenant-login-uri",
                    Title = "Tenant Login URI",
                    Value = authSettings.AzureAd.Authority,
                    InternalValue = authSettings.AzureAd.Authority,
                    DataType = SettingDataType.String
                });
            }
            if (!string.IsNullOrEmpty(authSettings?.AzureAd?.TenantId))
            {
                authItemsFromConfigs.Add(new SystemSettingModel
                {
                    Id = 7,
                    InternalRef = "auth*aad-directory-id",
                    Title = "Active Directory ID",
                    Value = authSettings.AzureAd.TenantId,
                    InternalValue = authSettings.AzureAd.TenantId,
                    DataType = SettingDataType.String
                });
            }
        }
        return authItemsFromConfigs;
    }
    /// <summary>
    /// Update default account setting.
    /// </summary>
    /// <param name="setting">Account setting model object.</param>
    /// <returns>Account setting model object.</returns>
    [LogBefore("update default account setting '{setting.SettingInternalName}' to '{setting.SelectedOptionInternalName}'.")]
    public AccountSettingUpdateModel UpdateDefaultAccountSettings(AccountSettingUpdateModel setting)
    {
        AccountContext.Service.ValidateFeature((int)FeatureType.SiteManagementEnabled);

        var item = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == setting.SettingInternalName);
        if (item != null)
        {
            item.Value = setting.SelectedOptionInternalName;
            Db.SaveChanges();
        }

        return setting;
    }

    /// <summary>
    /// Shows or hides a link type by id and item type.
    /// </summary>
    /// <param name="id">A link type id.</param>
    /// <param name="itemType">Id of item type.</param>
    /// <param name="active">Managed value.</param>
    public void SetLinkTypeActive(int id, int itemType, bool active)
    {
        var item = Db.Set<REFTypeToLinkType>().FirstOrDefault(l => l.LinkTypeId == id && l.TypeId == itemType);

        if (active && item == null)
        {
            Db.Set<REFTypeToLinkType>().Add(new REFTypeToLinkType
            {
                LinkTypeId = id,
                TypeId = itemType
            });
            Db.SaveChanges();
        }

        if (!active && item != null)
        {
            Db.Set<REFTypeToLinkType>().Remove(item);
            Db.SaveChanges();
        }
    }

    private void ScheduleSettingAssociatedJob(SystemSettingModel setting, string internalRef, Expression<Func<SYSJob, bool>>? predicate = null)
    {
        // Sample scheduling settings: "0 17 * * 5" or "0 15 * * *|Central America Standard Time"
        var crontab = setting.Value?.Contains('|') ?? false ? setting.Value.Split('|') : [setting.Value, null];
        var crontabValue = crontab[0];
        var timeZoneId = crontab.Length > 1 ? crontab[1] : null;

        if (CrontabSchedule.TryParse(crontabValue) == null)
        {
            throw new AttainException("Incorrect crontab value for the '" + internalRef + "' setting.");
        }

        TimeZoneInfo? timeZone = null;
        if (!string.IsNullOrEmpty(timeZoneId))
        {
            try
            {
                timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
            }
            catch (Exception e)
            {
                throw new AttainException("Incorrect time zone value for the '" + internalRef + "' setting.", e);
            }
        }

        SYSJob? job;
        try
        {
            job = predicate != null ? Db.Set<SYSJob>().FirstOrDefault(predicate) :
                                        Db.Set<SYSJob>().FirstOrDefault(x => x.InternalRef == internalRef);
            if (job == null)
            {
                throw new AttainException("Cannot find the job associated with the '" + internalRef + "' setting.");

            }

            job.Schedule = crontabValue;
            job.Timezone = timeZoneId;
            job.Active = true;
            Db.SaveChanges();
        }
        catch (AttainException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new AttainException("Cannot update the job associated with the '" + internalRef + "' setting.", e);
        }

        _jobScheduler.RecurringJob(job.InternalRef, job.InternalRef, crontabValue, timeZone);
    }
}
