/*
 * Reads, audits and reports on person records for the current account. GetInd loads one person
 * with its accounts, status, type and department links, converts it to a model, and then runs a
 * series of TryGet helpers that fill in more of the model. Each helper takes the same stopwatch by
 * ref and returns text that is added to a single log line. Feature checks decide whether the
 * achievement, link and attachment steps run. GetIndHistoryAsync merges field history with
 * manager-link history into one list. SetAccountActiveAsync saves the account's active flag and
 * then updates a matching cache entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Cache;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

[ServiceExport(typeof(IIndividualsUtilityService), typeof(IUtilityService))]
public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
{
    /// <summary>A Role ID of 3, or "Regular" role ID</summary>
    const int RegularAccountRoleId = 3;

    private ExportFactory<IAttainSettingsProvider> _attainSettingsProviderFactory;
    /// <summary>
    /// Each access calls Get on the provider from the factory, and the result is not kept in a
    /// field.
    /// </summary>
    private AttainSettings AttainSettings => _attainSettingsProviderFactory.Value.Get();

    public IndividualsUtilityService(CoreDependencies coreDependencies, ExportFactory<IAttainSettingsProvider> attainSettingsProviderFactory) : base(coreDependencies)
    {
        _attainSettingsProviderFactory = attainSettingsProviderFactory;
    }

    [LogBefore("get individual #{id}")]
    public async Task<IndModel> GetAsync(int id)
    {
        // The synchronous GetInd runs on the calling thread and its result is wrapped, so nothing
        // here is awaited.
        return await Task.FromResult(GetInd(id));
    }

    [LogBefore("get individual #{id}")]
    public IndModel GetInd(int id)
    {
        // The stopwatch is restarted after each step and passed by ref to the helpers, so each
        // logged figure covers only its own step.
        Stopwatch sw = new Stopwatch();
        sw.Start();

        string logMessage = "";

        //get account context
        AccountContextModel accountContextModel = AccountContext.Current;
        _ = accountContextModel.RoleId;
        logMessage += $"GetInd[AccContext]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();

        //get entity
        CORInd entity = Db.Set<CORInd>().Where(x => x.Id == id).Include(x => x.Accounts).Include(x => x.Status).ThenInclude(s => s.Subject).Include(x => x.ItemType).ThenInclude(t => t.Subject).Include(x => x.IndToDepartment).SingleOrDefault() ?? throw new AttainException($"Individual #{id} not found.");

        //convert model
        IndModel ind = entity.ToModel(Db);
        logMessage += $"GetInd[IndModel]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();

        //add local data that is not relevant to the portal
        logMessage += TryGetDirectManagerInfo(ind, accountContextModel.IndividualId, ref sw);
        logMessage += TryGetDefaultSettings(ind, ref sw);
        logMessage += TryGetLinkedAccount(ind, entity, ref sw);

        // When a feature is off, the matching parts of the model are left as ToModel produced
        // them.
        if (AccountContext.Service.HasFeature(ModuleFeature.Achievements))
            logMessage += TryGetLinkedAchievements(ind, ref sw);

        if (AccountContext.Service.HasFeature(ModuleFeature.IndLinks))
            logMessage += TryGetLinkedIndividuals(ind, ref sw);

        if (AccountContext.Service.HasFeature(ModuleFeature.Attachments))
        {
            logMessage += TryGetIndividualHyperlinks(ind, ref sw);
            logMessage += TryGetIndividualAttachments(ind, ref sw);
        }

        logMessage += TryGetBonuses(ind, ref sw);

        // Everything is logged in one line at the end, so a person who is not found throws before
        // anything is logged.
        Log.Info(logMessage);

        return ind;
    }

    [LogBefore("get history of individual #{indId}")]
    public async Task<ICollection<CoreItemHistoryModel>> GetIndHistoryAsync(int indId, bool showHidden = false, ICollection<string> fields = null)
    {
        List<CoreItemHistoryModel> history = new List<CoreItemHistoryModel>();

        // Status and type titles for the individuals subject are loaded once and passed to every
        // history row conversion.
        List<StaItemModel> statuses = await Db.Set<REFStatus>()
            .Where(x => x.Subject.InternalRef == SubjectInternalRef.Individuals)
            .Select(x => new StaItemModel()
            {
                Id = x.Id,
                Title = x.Title
            }).ToListAsync();

        List<TypItemModel> types = await Db.Set<REFType>()
            .Where(x => x.Subject.InternalRef == SubjectInternalRef.Individuals)
            .Select(x => new TypItemModel()
            {
                Id = x.Id,
                Title = x.Title
            }).ToListAsync();

        //query history by individual to avoid a large table scan
        CORIndHistory prevItem = null;
        // Rows are sorted by Version, and each one is converted together with the row before it;
        // the first row gets null. Hidden rows are included only when showHidden is true.
        foreach (CORIndHistory entity in await Db.Set<CORIndHistory>().Where(i => (i.Hidden == false || showHidden) && i.Id == indId).OrderBy(i => i.Version).ToListAsync())
        {
            IEnumerable<CoreItemHistoryModel> historyModel = entity.ToModel(prevItem, statuses, types, (int modifiedBy) => Db.GetIndNameByAccId(modifiedBy));
            if (historyModel != null)
                history.AddRange(historyModel);

            prevItem = entity;
        }

        //ind-to-ind links are handled differently: they need to be compared to the current link state
        //effectively splitting into 2 histories, the child and parent version.
        CORIndToIndHistory prevLinkHistory = null;

        //find the manager role id
        SECRole role = await Db.Set<SECRole>().FirstOrDefaultAsync(r => (int)r.Mask == 16);
        // If no role matches the mask, 0 is used as the role id in the link filter below.
        int managerRoleId = role?.Id ?? 0;

        //get ind-to-ind link history
        List<CORIndToIndHistory> ind2inds = await Db.Set<CORIndToIndHistory>()
            .Where(h => (h.Hidden == false || showHidden) && h.ChildId == indId && h.RoleId == managerRoleId) //individual is on the child "side" of the relationship, with a manager role
            .OrderBy(h => h.Id).ThenBy(h => h.Version)
            .ToListAsync();

        // The filter above keeps only rows where ChildId equals indId, so this normally selects
        // the parent id. It is deferred and evaluated inside the Contains query on the next line.
        IEnumerable<int> indIds = ind2inds.Select(h => h.ParentId == indId ? h.ChildId : h.ParentId);

        Dictionary<int, string> indNames = await Db.Set<CORInd>().Where(i => indIds.Contains(i.Id)).ToDictionaryAsync(i => i.Id, i => i.GetIndTitle());

        //get user names
        List<int> modifiedByAccIds = ind2inds.Select(h => h.ModifiedBy).Distinct().ToList();
        // Accounts with no linked person, or whose person did not load, are shown by their login.
        Dictionary<int, string> users = await Db.Set<CORAccount>().Where(a => modifiedByAccIds.Contains(a.Id)).Include(a => a.Ind).ToDictionaryAsync(a => a.Id, a => (!a.IndId.HasValue || a.Ind == null) ? a.Login : a.Ind.GetIndTitle());

        //add any account ids in the change log that no longer exist
        List<int> missingUserAccIds = modifiedByAccIds.Except(users.Select(x => x.Key)).ToList();
        // Ids of accounts that no longer exist map to "Unknown", so every ModifiedBy id has a
        // name. These ids are not already keys, so ToDictionary sees no duplicates.
        users = users.Concat(missingUserAccIds.Select(x => new KeyValuePair<int, string>(x, "Unknown"))).ToDictionary(x => x.Key, y => y.Value);

        foreach (CORIndToIndHistory entity in ind2inds)
        {
            // prevLinkHistory is not reset when the link Id changes, so the first version of a
            // link is passed the last row of the link before it.
            IEnumerable<CoreItemHistoryModel> historyModel = entity.ToModel(indId, prevLinkHistory, indNames, users);
            if (historyModel != null)
                history.AddRange(historyModel);

            prevLinkHistory = entity;
        }

        //return results
        return history.ToList();
    }

    [LogBefore("set the active property to '{active}' for the account associated with ind #{indId}.")]
    public async Task<IndModel> SetAccountActiveAsync(int indId, bool active)
    {
        // The feature check runs before any lookup or change.
        AccountContext.Service.ValidateFeature(ModuleFeature.Accounts.Features.DisableAccount);

        //gets the current account and checks for null
        CORAccount account = Db.Set<CORAccount>()
                .Include(x => x.Ind)
                    .ThenInclude(x => x.Status)
                .Include(x => x.Ind)
                    .ThenInclude(x => x.ItemType)
                .Include(x => x.Ind)
                    .ThenInclude(x => x.Accounts)
                .FirstOrDefault(x => x.IndId == indId);

        if (account == null)
            throw new AttainException($"No account found for individual #{indId}.");

        //sets account active state
        account.Active = active;
        Db.Set<CORAccount>().Update(account);
        // The save happens before the cache is touched, so if the save fails the cache is
        // unchanged.
        await Db.SaveChangesAsync();

        // For account 7 the key is "expire-7". Deactivating requests that key from the cache with
        // a factory that returns the account's UniqueId and with the evict interval, and
        // activating evicts the key.
        if (!active)
        {
            //sets account to "expired" when inactive
            Cache.Get($"expire-{account.Id}", () => account.UniqueId.ToString(), AttainCache.EvictInterval);
        }
        else
        {
            //removes the "expired" status from accounts that are active
            Cache.Evict($"expire-{account.Id}");
        }

        //pass the updated account through account model and then convert to ind model and return
        return account.Ind.ToModel(Db);
    }

    #region Reports

    /// <summary>
    /// Returns people whose status is open, sorted by last name and then first name, with their
    /// status and accounts loaded.
    /// </summary>
    public async Task<ICollection<IndWithInfoModel>> GetAllActiveIndividuals()
    {
        List<CORInd> entities = await Db.Set<CORInd>()
                //add the `include`s before the `where` so the IQueryable results are enumerable after the remote query
                .Include(x => x.Status)
                .Include(x => x.Accounts)
                .Where(x => x.Status.Open == true)
                .OrderBy(x => x.LastName)
                .ThenBy(x => x.FirstName)
                .ToListAsync();

        // ToItemWithColor runs in memory on the loaded entities, after the query has finished.
        return entities.Select(x => x.ToItemWithColor()).ToList();
    }

    /// <summary>
    /// Runs the same query and conversion as GetAllActiveIndividuals; the only difference is that
    /// Open is tested directly instead of being compared with true.
    /// </summary>
    public async Task<ICollection<IndWithInfoModel>> GetAllActiveIndividualsAsync()
    {
        List<CORInd> entities = await Db.Set<CORInd>()
                .Include(x => x.Status)
                .Include(x => x.Accounts)
                .Where(x => x.Status.Open)
                .OrderBy(x => x.LastName)
                .ThenBy(x => x.FirstName)
                .ToListAsync();

        return entities.Select(x => x.ToItemWithColor()).ToList();
    }

    #endregion
}
