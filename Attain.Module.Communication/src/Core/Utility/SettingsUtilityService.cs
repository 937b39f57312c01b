/*
 * Stores and reads communication settings at site, organization and account scope and turns them
 * into display models. The async members wrap the synchronous ones with Task.FromResult, so all
 * work is done before they return. Create, Update, Delete, Get and List switch on the scope to
 * pick the COMSettingSite, COMSettingOrganization or COMSettingAccount table. CreateOrUpdate
 * writes the current account's setting together with its range rows. GetNotificationRules merges
 * an account's custom, organization, site and matching system rules through
 * ConvertSettingToNotificationRule. GetRuleSettings builds the five editable fields (range,
 * timeframe, method, schedule, mute) for one rule, using the filters utility for range points and
 * favorites.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Module.Communication.Contract;
using Attain.Module.Communication.Storage.Entities;
using Attain.Contract.Cron;
using Attain.Contract.Models;
using Attain.Contract.Enums;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Module.Communication.Core.Utility
{
    [ServiceExport(typeof(ISettingsUtilityService), typeof(ICommunicationCoreUtilityService))]
    [ServiceFilter]
    public class SettingsUtilityService : CommunicationCoreUtilityService, ISettingsUtilityService
    {
        /// <summary>
        /// Supplies the range points and range favorites used when describing and editing range
        /// rows.
        /// </summary>
        private IFiltersUtilityService _filtersUtilService { get; set; }
        protected E2MConverter E2M { get; set; }

        public SettingsUtilityService(CommunicationCoreDependencies coreDependencies, E2MConverter e2m, IFiltersUtilityService filtersUtilityService) : base(coreDependencies)
        {
            _filtersUtilService = filtersUtilityService;
            E2M = e2m;
        }


        [LogBefore("create a new communication setting. Scope='{model.Scope}' with Type='{model.Type}', Mute='{model.Mute}', ActionId='{model.ActionId}', Customizable='{model.Customizable}', RuleId='{model.RuleId}'")]
        public async Task<CommunicationSettingModel> CreateAsync(CommunicationSettingModel model)
        {
            // Create runs synchronously on the calling thread and its result is wrapped in a
            // completed task; every async member below follows the same pattern.
            return await Task.FromResult(Create(model));
        }

        [LogBefore("create or update communication setting #{model.Id}")]
        public async Task<NotificationRuleModel> CreateOrUpdateAsync(CommunicationSettingModel model)
        {
            return await Task.FromResult(CreateOrUpdate(model));
        }

        [LogBefore("delete an communication setting Id='{model.Id}' in Scope='{model.Scope}'")]
        public async Task<bool> DeleteAsync(CommunicationSettingModel model)
        {
            return await Task.FromResult(Delete(model));
        }

        [LogBefore("get an communication setting Id='{id}' in Scope='{scope}'")]
        public async Task<CommunicationSettingModel> GetAsync(int id, CommunicationSettingScope scope)
        {
            return await Task.FromResult(Get(id, scope));
        }

        [LogBefore("get all notification rules for account id='{accountId}'")]
        public async Task<ICollection<NotificationRuleModel>> GetNotificationRulesAsync(int accountId)
        {
            return await Task.FromResult(GetNotificationRules(accountId));
        }

        [LogBefore("get rule settings for id='{id}' and actionId='{actionId}'")]
        public async Task<ICollection<AccountDefaultSettingModel>> GetRuleSettingsAsync(int id, int actionId)
        {
            return await Task.FromResult(GetRuleSettings(id, actionId));
        }

        [LogBefore("get all communication setting in Scope='{scope}'")]
        public async Task<ICollection<CommunicationSettingModel>> ListAsync(CommunicationSettingScope scope)
        {
            return await Task.FromResult(List(scope));
        }

        [LogBefore("update an communication setting Id='{model.Id}'. Scope='{model.Scope}' with Type='{model.Type}', Mute='{model.Mute}', ActionId='{model.ActionId}', Customizable='{model.Customizable}', RuleId='{model.RuleId}'")]
        public async Task<CommunicationSettingModel> UpdateAsync(CommunicationSettingModel model)
        {
            return await Task.FromResult(Update(model));
        }
        /// <summary>
        /// Create or Update a Custom notification rule.
        /// </summary>
        public NotificationRuleModel CreateOrUpdate(CommunicationSettingModel model)
        {
            // The owner is always the account from AccountContext, never an account ID carried by
            // the model.
            var accountId = AccountContext!.Service!.Get().Id;
            // The scope test sits inside the query predicate. A model whose Scope is not Account,
            // or whose Id is missing or belongs to another account, matches nothing, so a new
            // COMSettingAccount is created.
            var setting = Db.Set<COMSettingAccount>().FirstOrDefault(s => model.Scope == CommunicationSettingScope.Account && s.Id == model.Id && s.AccountId == accountId) ?? new COMSettingAccount();
            setting.AccountId = accountId;
            setting.ActionId = model.ActionId;
            setting.Mute = model.Mute;
            setting.RuleId = model.RuleId;
            setting.ScheduleId = model.ScheduleId;
            setting.TimeframeId = model.TimeframeId;
            setting.Type = model.Type;
            // A positive Id means the row was loaded and is updated in place; otherwise the new
            // row is added.
            if (setting.Id > 0)
                Db.Entry(setting).State = EntityState.Modified;
            else
                setting = Db.Set<COMSettingAccount>().Add(setting).Entity;
            // Saved at this point so that a new setting has its database Id before range rows
            // referring to it are written.
            Db.SaveChanges();
            // Each range is a pair [pointId, level], e.g. [[4, 2], [7, 0]], and every inner array
            // needs at least two elements. A null Ranges is treated as empty, which removes all
            // point rows.
            var ranges = model.Ranges ?? new int[][] { };
            var points = ranges.Select(r => r[0]).ToList();
            var aRanges = Db.Set<COMSettingAccountToRange>().Where(x => x.AccountSettingId == setting.Id).ToList();
            // Removes point rows whose point is not in the incoming list; rows without a PointId
            // are kept. With incoming points 4 and 7 and stored rows for 4 and 9, only the row for
            // 9 goes.
            Db.Set<COMSettingAccountToRange>().RemoveMany(x => x.AccountSettingId == setting.Id && x.PointId.HasValue && !points.Contains(x.PointId.Value));
            foreach (var range in ranges)
            {
                var existingRange = aRanges.FirstOrDefault(x => x.PointId == range[0]);
                if (existingRange != null)
                {
                    int? level = existingRange.Level;
                    // Only a changed level is written; e.g. stored level 3 with incoming [4, 2]
                    // becomes 2.
                    if (level != range[1])
                    {
                        Db.Set<COMSettingAccountToRange>().Modify(existingRange);
                        // A level of 0 is stored as null, meaning no level; SelectedRange turns
                        // null back into 0 when the setting is read.
                        existingRange.Level = range[1] == 0 ? default(int?) : range[1];
                    }
                }
                else
                {
                    Db.Set<COMSettingAccountToRange>().Add(new COMSettingAccountToRange
                    {
                        AccountSettingId = setting.Id,
                        PointId = range[0],
                        Level = range[1] == 0 ? default(int?) : range[1]
                    });
                }
            }
            Db.SaveChanges();
            // Passes the "Custom Rule" scope so the summary includes the range titles just
            // written.
            return ConvertSettingToNotificationRule(setting.ToModel(), "Custom Rule");
        }
        /// <summary>
        /// Create a Communication Setting.
        /// </summary>
        public CommunicationSettingModel Create(CommunicationSettingModel model)
        {
            var rsult = model;
            // A scope with no case here, such as System, saves nothing and returns the model as
            // given.
            switch (model.Scope)
            {
                case CommunicationSettingScope.Site:
                    var siteC = Db.Set<COMSettingSite>().Add(model.ToSiteEntity()).Entity;
                    Db.SaveChanges();
                    rsult = siteC.ToModel();
                    break;
                case CommunicationSettingScope.Organization:
                    var orgC = model.ToOrganizationEntity();
                    Db.Set<COMSettingOrganization>().Add(orgC);
                    Db.SaveChanges();
                    rsult = orgC.ToModel();
                    break;
                case CommunicationSettingScope.Account:
                    var acC = model.ToAccountEntity();
                    // Account settings always get the current account as owner, whatever AccId the
                    // model carries.
                    acC.AccountId = AccountContext!.Service!.Get().Id;
                    Db.Set<COMSettingAccount>().Add(acC);
                    Db.SaveChanges();
                    // The result is rebuilt from the saved entity so that it carries the new
                    // database Id.
                    rsult = acC.ToModel();
                    break;
            }
            return rsult;
        }

        /// <summary>
        /// Update a Communication Setting.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public CommunicationSettingModel Update(CommunicationSettingModel model)
        {
            var rsult = model;
            // Each scope loads its row by Id and throws ArgumentException if it is missing. A
            // scope with no case returns the input model, and nothing is saved.
            switch (model.Scope)
            {
                case CommunicationSettingScope.Site:
                    var site = Db.Set<COMSettingSite>().FirstOrDefault(a => a.Id == model.Id);
                    if (site == null)
                        throw new ArgumentException($"The ID={model.Id} of the Communication Setting in Scope={model.Scope} is not valid.", nameof(model.Id));
                    Db.Set<COMSettingSite>().Modify(site);
                    site.Mute = model.Mute;
                    site.ScheduleId = model.ScheduleId;
                    site.RuleId = model.RuleId;
                    site.ActionId = model.ActionId;
                    site.TimeframeId = model.TimeframeId;
                    site.Type = model.Type;
                    site.Customizable = model.Customizable;
                    Db.SaveChanges();
                    rsult = site.ToModel();
                    break;
                case CommunicationSettingScope.Organization:
                    var org = Db.Set<COMSettingOrganization>().FirstOrDefault(a => a.Id == model.Id);
                    if (org == null)
                        throw new ArgumentException($"The ID={model.Id} of the Communication Setting in Scope={model.Scope} is not valid.", nameof(model.Id));
                    Db.Set<COMSettingOrganization>().Modify(org);
                    org.Mute = model.Mute;
                    org.ScheduleId = model.ScheduleId;
                    org.RuleId = model.RuleId;
                    org.ActionId = model.ActionId;
                    org.TimeframeId = model.TimeframeId;
                    org.Type = model.Type;
                    org.Customizable = model.Customizable;
                    Db.SaveChanges();
                    rsult = org.ToModel();
                    break;
                // Account settings copy the same fields as the other scopes except Customizable.
                case CommunicationSettingScope.Account:
                    var account = Db.Set<COMSettingAccount>().FirstOrDefault(a => a.Id == model.Id);
                    if (account == null)
                        throw new ArgumentException($"The ID={model.Id} of the Communication Setting in Scope={model.Scope} is not valid.", nameof(model.Id));
                    Db.Entry(account).State = EntityState.Modified;
                    account.Mute = model.Mute;
                    account.ScheduleId = model.ScheduleId;
                    account.RuleId = model.RuleId;
                    account.ActionId = model.ActionId;
                    account.TimeframeId = model.TimeframeId;
                    account.Type = model.Type;
                    Db.SaveChanges();
                    rsult = account.ToModel();
                    break;
            }
            return rsult;
        }

        /// <summary>
        /// Delete a Communication Setting.
        /// </summary>
        public bool Delete(CommunicationSettingModel model)
        {
            // True only when a row of the given scope and Id was found and removed. SaveChanges
            // runs in every case, including when nothing matched.
            bool rsult = false;
            switch (model.Scope)
            {
                case CommunicationSettingScope.Site:
                    var site = Db.Set<COMSettingSite>().FirstOrDefault(a => a.Id == model.Id);
                    if (site != null)
                    {
                        site = Db.Set<COMSettingSite>().Remove(site).Entity;
                        rsult = true;
                    }
                    break;
                case CommunicationSettingScope.Organization:
                    var org = Db.Set<COMSettingOrganization>().FirstOrDefault(a => a.Id == model.Id);
                    if (org != null)
                    {
                        org = Db.Set<COMSettingOrganization>().Remove(org).Entity;
                        rsult = true;
                    }
                    break;
                case CommunicationSettingScope.Account:
                    // The range rows are loaded along with the account setting so they can be
                    // removed in the same save.
                    var account = Db.Set<COMSettingAccount>().Include(a => a.AccountToRange).FirstOrDefault(a => a.Id == model.Id);
                    if (account != null)
                    {
                        // ToArray forces the lazy Select to run, which is what actually calls
                        // Remove for each range row.
                        account.AccountToRange?.ToList().Select(a2r => Db.Set<COMSettingAccountToRange>().Remove(a2r)).ToArray();
                        account = Db.Set<COMSettingAccount>().Remove(account).Entity;
                        rsult = true;
                    }
                    break;
            }
            Db.SaveChanges();
            return rsult;
        }

        /// <summary>
        /// Get a Communication Setting.
        /// </summary>
        public CommunicationSettingModel? Get(int id, CommunicationSettingScope scope)
        {
            // Stays null when no row matches or when the scope has no case.
            CommunicationSettingModel? model = null;
            switch (scope)
            {
                case CommunicationSettingScope.Site:
                    var site = Db.Set<COMSettingSite>().FirstOrDefault(a => a.Id == id);
                    if (site != null)
                        model = site.ToModel();
                    break;
                case CommunicationSettingScope.Organization:
                    var org = Db.Set<COMSettingOrganization>().FirstOrDefault(a => a.Id == id);
                    if (org != null)
                        model = org.ToModel();
                    break;
                case CommunicationSettingScope.Account:
                    var account = Db.Set<COMSettingAccount>().FirstOrDefault(a => a.Id == id);
                    if (account != null)
                        model = account.ToModel();
                    break;
            }
            return model;
        }

        /// <summary>
        /// List all Communication Settings
        /// </summary>
        public ICollection<CommunicationSettingModel> List(CommunicationSettingScope scope)
        {
            // No account filter is applied, so Account scope lists the rows of every account. A
            // scope with no case gives an empty list.
            var list = new List<CommunicationSettingModel>();
            switch (scope)
            {
                case CommunicationSettingScope.Site:
                    var sites = Db.Set<COMSettingSite>().ToList();
                    if (sites?.Count > 0)
                        foreach (var e in sites)
                            list.Add(e.ToModel());
                    break;
                case CommunicationSettingScope.Organization:
                    var orgs = Db.Set<COMSettingOrganization>().ToList();
                    if (orgs?.Count > 0)
                        foreach (var e in orgs)
                            list.Add(e.ToModel());
                    break;
                case CommunicationSettingScope.Account:
                    var accounts = Db.Set<COMSettingAccount>().ToList();
                    if (accounts?.Count > 0)
                        foreach (var e in accounts)
                            list.Add(e.ToModel());
                    break;
            }
            return list;
        }

        /// <summary>
        /// List Notification Rules for an Account.
        /// </summary>
        public ICollection<NotificationRuleModel> GetNotificationRules(int accountId)
        {
            // An accountId of zero or less falls back to the current account. When there is none
            // it becomes 0, which matches no account and gives an empty list.
            var id = accountId <= 0 ? AccountContext!.Service?.Get()?.Id ?? 0 : accountId;
            var list = new List<NotificationRuleModel>();
            var account = Db.Set<CORAccount>().FirstOrDefault(x => x.Id == id);
            if (account != null)
            {
                string scope = string.Empty;
                var points = Db.Set<COMSettingAccountToRange>().FirstOrDefault(x => x.AccountSettingId == id);
                // Rules are appended in a fixed order: the account's own (custom) settings, then
                // organization, site and finally system rules, each tagged with its scope label.
                var cRules = Db.Set<COMSettingAccount>().Where(x => x.AccountId == id).ToList();
                if (cRules?.Count > 0)
                {
                    scope = "Custom Rule";
                    foreach (var e in cRules)
                    {
                        var model = e.ToModel();
                        list.Add(ConvertSettingToNotificationRule(model, scope));
                    }
                }
                // Only the first organization link of the account's individual is used; an account
                // with no individual gets no organization rules.
                var indOrg = account.IndId.HasValue ? Db.Set<CORIndToOrg>().FirstOrDefault(x => x.IndId == account.IndId) : null;
                var orgId = indOrg?.OrgId;
                var oRules = orgId.HasValue ? Db.Set<COMSettingOrganization>().Where(x => x.OrgId == orgId)?.ToList() : null;
                if (oRules?.Count > 0)
                {
                    scope = "Organization Rule";
                    foreach (var e in oRules)
                    {
                        var model = e.ToModel();
                        list.Add(ConvertSettingToNotificationRule(model, scope));
                    }
                }
                // Site rules are not filtered by account, so all of them are included.
                var sRules = Db.Set<COMSettingSite>().ToList();
                if (sRules?.Count > 0)
                {
                    scope = "Site Rule";
                    foreach (var e in sRules)
                    {
                        var model = e.ToModel();
                        list.Add(ConvertSettingToNotificationRule(model, scope));
                    }
                }
                var isInd = account.IndId.HasValue;
                // Add System Rules (or overrides)...
                var systemRules = Db.Set<SYSRule>().Include(x => x.RuleToAction).Include(x => x.RuleToWho).Where(x => x.Active && x.Type == RuleType.System && x.RuleToAction.Any(r => r.Action.Category == ActionCategory.Communication) && (x.RuleToWho.Any(r => r.Who.InternalRef == "anybody") || (isInd && x.RuleToInd.Any(r => r.IndId == account.IndId)))).Include(x => x.RuleToAction).ToList();
                if (systemRules?.Count > 0)
                {
                    scope = "System Rule";
                    // newList is a snapshot of the custom, organization and site entries. A system
                    // rule/action pair is skipped only when one of those already has the same
                    // RuleId and ActionId; system entries added in this loop are not compared with
                    // each other.
                    var newList = new List<NotificationRuleModel>();
                    newList.AddRange(list);
                    foreach (var rule in systemRules)
                    {
                        foreach (var a in rule.RuleToAction.ToList())
                        {
                            // One entry per action of the rule. Id and RuleId are both the rule's
                            // Id, and schedule and timeframe default to 1.
                            var setting = new CommunicationSettingModel
                            {
                                Id = rule.Id,
                                AccId = id,
                                RuleId = rule.Id,
                                ScheduleId = 1,
                                TimeframeId = 1,
                                ActionId = a.ActionId,
                                Customizable = true,
                                Mute = false,
                                Scope = CommunicationSettingScope.System,
                                Type = CommunicationType.Immediate
                            };
                            if (a != null)
                                setting.ActionId = a.ActionId;
                            if (newList.FirstOrDefault(x => x.RuleId == setting.RuleId && x.ActionId == setting.ActionId) == null)
                                list.Add(ConvertSettingToNotificationRule(setting, scope));
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Builds the readable summary of one setting: schedule and occurrence texts from cron
        /// expressions, a title from the rule's event condition, the action label and, for custom
        /// rules only, the range titles. Each lookup is a separate Db query.
        /// </summary>
        private NotificationRuleModel ConvertSettingToNotificationRule(CommunicationSettingModel setting, string scope)
        {
            var model = new NotificationRuleModel();
            model.Id = setting.Id;
            model.Scope = scope;
            model.Mute = setting.Mute;
            // A muted setting gets no Schedule text at all.
            if (!setting.Mute)
            {
                model.Schedule = $"**Immediately**";
                // Without a schedule row the text stays "**Immediately**"; otherwise the
                // schedule's cron is turned into a description.
                var schedule = setting.ScheduleId.HasValue ? Db.Set<COMSchedule>().FirstOrDefault(x => x.Id == setting.ScheduleId.Value) : null;
                if (schedule != null)
                {
                    model.Schedule = CronExpressionDescriptor.GetDescription(schedule.Cron, new CronExpressionOptions { AnytimeText = "**Immediately**" });
                }
            }
            model.Ocurred = "**Anytime**";
            var timeframe = setting.TimeframeId.HasValue ? Db.Set<COMTimeframe>().FirstOrDefault(x => x.Id == setting.TimeframeId.Value) : null;
            if (timeframe != null)
            {
                model.Ocurred = CronExpressionDescriptor.GetDescription(timeframe.Cron, new CronExpressionOptions { AnytimeText = "**Anytime**", EveryText = "any" });
            }

            var rule = Db.Set<SYSRule>().Include(x => x.EventType).FirstOrDefault(x => x.Id == setting.RuleId);
            if (rule != null)
            {
                model.RuleId = rule.Id;
                model.EventType = rule.EventType?.Title;
                var title = string.Empty;
                // EventCondition holds a JSON list of key/value pairs. For example,
                // [{"Key":"Priority","Value":"High"},{"Key":"Status","Value":"3"}] yields "When
                // Priority goes to High, When Status goes to " followed by the title of status 3.
                var condition = string.IsNullOrEmpty(rule.EventCondition) ? null : JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(rule.EventCondition);
                if (condition?.Count > 0)
                {
                    foreach (var c in condition)
                    {
                        if (!string.IsNullOrEmpty(title))
                            title += ", ";
                        switch (c.Key)
                        {
                            case "Status":
                                // Status values are status IDs, and a non-numeric value makes
                                // int.Parse throw. An unknown ID leaves the text after "goes to "
                                // empty.
                                int statusId = int.Parse(c.Value);
                                var status = Db.Set<REFStatus>().FirstOrDefault(x => x.Id == statusId);
                                title += $"When {c.Key} goes to {status?.Title}";
                                break;
                            case "System":
                                string system = c.Value;
                                // The two known system codes are shown by display name; any other
                                // value is shown as stored.
                                switch (c.Value)
                                {
                                    case "devops":
                                        system = "Microsoft Azure DevOps"; break;
                                    case "svcnow":
                                        system = "ServiceNow Project"; break;
                                }
                                title += $"When {c.Key} goes to {system}";
                                break;
                            default:
                                title += $"When {c.Key} goes to {c.Value}"; break;
                        }
                    }
                    model.Title = title;
                }
                // Without any condition the title is "When " followed by the event type title.
                if (string.IsNullOrEmpty(title))
                {
                    model.Title = $"When {model.EventType}";
                }
            }
            var action = Db.Set<REFAction>().FirstOrDefault(x => x.Id == setting.ActionId);
            // An unknown action gives ActionId 0 and, unless the setting is muted, no Action text.
            model.ActionId = action != null ? action.Id : 0;

            if (setting.Mute)
            {
                // A muted setting reads "Mute " plus the action title, or "Mute Notification" when
                // there is no title.
                model.Action = string.IsNullOrEmpty(action?.Title) ? "Mute Notification" : $"Mute {action.Title}";
                model.Mute = true;
            }
            else if (action != null)
            {
                model.Action = action.Title;
            }
            var f = new List<string>();
            // Only custom rules have range rows, so this literal must match the scope label used
            // by callers. Ordering by favorite then point keeps the text order stable.
            var favoritePoints = scope == "Custom Rule" ? Db.Set<COMSettingAccountToRange>().Where(x => x.AccountSettingId == setting.Id).OrderBy(x => x.FavoriteId).ThenBy(x => x.PointId).ToList() : null;
            if (favoritePoints != null)
            {
                var favorites = _filtersUtilService.GetRangeFavorites("ach");
                var points = _filtersUtilService.GetRangePoints(false);
                foreach (var comSettingAccountToRange in favoritePoints)
                {
                    if (comSettingAccountToRange.FavoriteId.HasValue)
                    {
                        // A row can add both a favorite title and a point title; IDs missing from
                        // the lookups are skipped.
                        var a = favorites.FirstOrDefault(x => x.Id == comSettingAccountToRange.FavoriteId);
                        if (a != null)
                            f.Add(a.Title);
                    }
                    if (comSettingAccountToRange.PointId.HasValue)
                    {
                        var a = points.FirstOrDefault(x => x.Id == comSettingAccountToRange.PointId);
                        if (a != null)
                            f.Add(a.Title);
                    }
                }
            }
            // With no titles found the range reads "Any"; otherwise the titles are joined with
            // commas.
            model.Range = f.Count == 0 ? "Any" : string.Join(", ", f);
            return model;
        }

        /// <summary>
        /// Get all settings definition for a notification rule.
        /// </summary>
        [LogBefore("get rule settings for id='{id}' and actionId='{actionId}'")]
        public ICollection<AccountDefaultSettingModel> GetRuleSettings(int id, int actionId)
        {
            // Returns five fields in a fixed order, with Id and Order running from 1 to 5: range,
            // timeframe, method, schedule and mute. An account setting matching id and actionId
            // fills them with its values; otherwise they show defaults.
            var result = new List<AccountDefaultSettingModel>();
            // SelectedRange writes the stored levels into these same point objects, so
            // CreateRangeOptions has to run after it.
            ICollection<FilterRangePointModel> points = _filtersUtilService.GetRangePoints(false);

            COMSettingAccount? accRule = Db.Set<COMSettingAccount>().Include(x => x.AccountToRange).FirstOrDefault(x => x.Id == id && x.ActionId == actionId);
            if (accRule != null)
            {
                var rule = Db.Set<SYSRule>().Include(x => x.RuleToAction).FirstOrDefault(x => x.Id == accRule.RuleId);
                var selected = SelectedRange(accRule, points);
                // A point is marked selected when its Id is the first element of any stored pair.
                var accOptions = CreateRangeOptions(points, f => selected.Value != null && selected.Value.Any(v => v[0] == f.Id));
                var accSetting = CreateRangeSetting(selected.Key, selected.Value, accOptions);
                result.Add(accSetting);
            }
            else
            {
                var rule = Db.Set<SYSRule>().Include(x => x.RuleToAction).FirstOrDefault(x => x.Id == id && x.RuleToAction.Any(a => a.ActionId == actionId));
                // Without an account setting no point is selected and the range reads "Any".
                var sysOptions = CreateRangeOptions(points, f => false);
                var sysSetting = CreateRangeSetting("Any", null, sysOptions);
                result.Add(sysSetting);
            }

            var timeframes = Db.Set<COMTimeframe>().ToList();
            // Without an account setting, timeframe and schedule default to ID 1 and the method
            // defaults to the requested actionId.
            int tfId = accRule?.TimeframeId ?? 1;
            var tf = timeframes.FirstOrDefault(t => t.Id == tfId);
            var timeframeSetting = CreateTimeframeSetting(timeframes, tf);
            result.Add(timeframeSetting);

            // Only active communication actions are offered. If the chosen action is not among
            // them, the method field has no label or value.
            var actions = Db.Set<REFAction>().Where(x => x.Active && x.Category == ActionCategory.Communication).ToList();
            int actId = accRule?.ActionId ?? actionId;
            var act = actions.FirstOrDefault(a => a.Id == actId);
            var actionSetting = CreateMethodSetting(actions, act);
            result.Add(actionSetting);

            var schedules = Db.Set<COMSchedule>().ToList();
            int schId = accRule?.ScheduleId ?? 1;
            var sch = schedules.FirstOrDefault(t => t.Id == schId);
            var scheduleSetting = CreateScheduleSetting(schedules, sch);
            result.Add(scheduleSetting);

            // Mute defaults to off when there is no account setting.
            var muteSetting = CreateMuteSetting(accRule?.Mute ?? false);
            result.Add(muteSetting);
            return result;
        }

        /// <summary>
        /// Builds one option per range point, each with its level choices. MaxLevel 3 gives "1
        /// Level", "2 Levels", "3 Levels" and "All Levels" (value -1), while MaxLevel 0 gives an
        /// empty list. A level is marked selected when it equals the point's Level, which
        /// SelectedRange may have set.
        /// </summary>
        private ICollection<AccountSettingsOptionModel> CreateRangeOptions(ICollection<FilterRangePointModel> points, Func<FilterRangePointModel, bool> selected)
        {
            Func<FilterRangePointModel, ICollection<AccountSettingsOptionModel>?> options = f =>
            {
                var list = Enumerable.Range(1, f.MaxLevel).Select(i => new AccountSettingsOptionModel { Title = $"{i} Level{(i == 1 ? "" : "s")}", InternalName = $"{i}", Selected = f.Level == i }).ToList();
                if (f.MaxLevel > 0)
                {
                    list.Add(new AccountSettingsOptionModel { Title = $"All Levels", InternalName = "-1", Selected = f.Level == -1 });
                }
                return list;
            };
            return points.Select(f => new AccountSettingsOptionModel
            {
                Title = f.Title,
                InternalName = $"{f.Id}",
                Selected = selected(f),
                Options = options(f)
            }).ToList();
        }
        /// <summary>
        /// Value holds the selected pairs as JSON, e.g. [[4,2],[7,0]], or null when nothing is
        /// selected.
        /// </summary>
        private AccountDefaultSettingModel CreateRangeSetting(string label, object? value, ICollection<AccountSettingsOptionModel> options)
        {
            return new AccountDefaultSettingModel
            {
                Id = 1,
                InternalRef = "com-acc*range",
                DataType = Attain.Contract.Enums.SettingDataType.Number,
                Category = "When",
                Title = "Range",
                Order = 1,
                Label = label,
                Value = value != null ? JsonConvert.SerializeObject(value) : null,
                Options = options
            };
        }

        /// <summary>
        /// Returns a label and the [pointId, level] pairs for the setting's point rows. As a side
        /// effect it copies each stored level onto the matching point model. Null levels become 0,
        /// and pairs whose point is not in the list are dropped. E.g. point 4 at level 2 and point
        /// 7 with no level give [[4,2],[7,0]], labelled "2 selected".
        /// </summary>
        private KeyValuePair<string, int[][]?> SelectedRange(COMSettingAccount accRule, ICollection<FilterRangePointModel> points)
        {
            var accPoints = accRule.AccountToRange.Where(x => x.PointId != null).ToList();
            foreach (var accPoint in accPoints)
            {
                var point = points.FirstOrDefault(p => p.Id == accPoint.PointId);
                if (point != null)
                {
                    if (accPoint.Level != null)
                        point.Level = accPoint.Level.Value;
                }
            }
            if (accPoints.Count == 0)
            {
                return new KeyValuePair<string, int[][]?>("Any", null);
            }
            int[][] value = accPoints.Select(x => new int[] { x.PointId!.Value, x.Level != null ? x.Level.Value : 0 }).Where(x => points.Any(p => p.Id == x[0])).ToArray();
            // A single stored row is labelled with its point's title. Otherwise the count in the
            // label is the number of kept pairs, not the number of stored rows.
            var label = accPoints.Count == 1 ? points.FirstOrDefault(p => p.Id == accPoints.First().PointId)?.Title ?? $"{value.Length} selected" : $"{value.Length} selected";
            return new KeyValuePair<string, int[][]?>(label, value);
        }

        /// <summary>
        /// Single-select list of all timeframes with the chosen one marked. selected must not be
        /// null, since its Title and Id are read directly.
        /// </summary>
        private AccountDefaultSettingModel CreateTimeframeSetting(ICollection<COMTimeframe> timeframes, COMTimeframe selected)
        {
            return new AccountDefaultSettingModel
            {
                Id = 2,
                InternalRef = "com-acc*timeframe",
                DataType = Attain.Contract.Enums.SettingDataType.SsList,
                Category = "When",
                Title = "Ocurred",
                Order = 2,
                Label = selected.Title,
                Value = $"{selected.Id}",
                Options = timeframes.Select(t => new AccountSettingsOptionModel
                {
                    Title = t.Title,
                    InternalName = $"{t.Id}",
                    Selected = t.Id == selected.Id
                }).ToList()
            };
        }
        /// <summary>
        /// Unlike the timeframe and schedule fields, a null selection is allowed here and leaves
        /// Label and Value null.
        /// </summary>
        private AccountDefaultSettingModel CreateMethodSetting(ICollection<REFAction> actions, REFAction selected)
        {
            return new AccountDefaultSettingModel
            {
                Id = 3,
                InternalRef = "com-acc*method",
                DataType = Attain.Contract.Enums.SettingDataType.SsList,
                Category = "Send Communication",
                Title = "Method",
                Order = 3,
                Label = selected?.Title,
                Value = selected != null ? $"{selected.Id}" : null,
                Options = actions.Select(s => new AccountSettingsOptionModel
                {
                    Title = s.Title,
                    InternalName = $"{s.Id}",
                    Selected = s.Id == selected?.Id
                }).ToList()
            };
        }
        /// <summary>
        /// Same shape as the timeframe field, built over schedules; selected must not be null.
        /// </summary>
        private AccountDefaultSettingModel CreateScheduleSetting(ICollection<COMSchedule> schedules, COMSchedule selected)
        {
            return new AccountDefaultSettingModel
            {
                Id = 4,
                InternalRef = "com-acc*schedule",
                DataType = Attain.Contract.Enums.SettingDataType.SsList,
                Category = "Send Communication",
                Title = "Schedule",
                Order = 4,
                Label = selected.Title,
                Value = $"{selected.Id}",
                Options = schedules.Select(s => new AccountSettingsOptionModel
                {
                    Title = s.Title,
                    InternalName = $"{s.Id}",
                    Selected = s.Id == selected.Id
                }).ToList()
            };
        }
        /// <summary>
        /// Boolean field stored as "1" or "0", with Yes and No options of which exactly one is
        /// selected.
        /// </summary>
        private AccountDefaultSettingModel CreateMuteSetting(bool mute)
        {
            return new AccountDefaultSettingModel
            {
                Id = 5,
                InternalRef = "com-acc*mute",
                DataType = Attain.Contract.Enums.SettingDataType.Bool,
                Category = "Send Communication",
                Title = "Mute",
                Order = 5,
                Label = mute ? "Yes" : "No",
                Value = mute ? "1" : "0",
                Options = new List<AccountSettingsOptionModel> { new AccountSettingsOptionModel { InternalName = "1", Title = "Yes", Selected = mute }, new AccountSettingsOptionModel { InternalName = "0", Title = "No", Selected = !mute } }
            };
        }
    }
}
