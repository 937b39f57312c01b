/*
 * Loads, audits and changes staff records for one person. GetInd checks access, loads the person
 * with related rows, maps them to a model and fills it in stages, some only when a service feature
 * is on, and logs each stage's timing in one line. GetIndHistoryAsync merges the person's own
 * change rows with manager-link changes, resolving ids to names first. SetAccountActiveAsync saves
 * the login's active flag, then updates a cache entry keyed by account id. The two listing methods
 * return people whose status is open, sorted by last name and then first name.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Cache;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Cache;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Attain.Storage.RaptorDb;
using Attain.Storage.RaptorDb.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MsgReader.Exceptions;
using RaptorDB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IIndividualsUtilityService), typeof(IUtilityService))]
    public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
    {
        private const int RegularAccountRoleId = 3;

        private ExportFactory<IAttainSettingsProvider> _attainSettingsProviderFactory;
        /// <summary>
        /// Each access calls Get on the factory's Value, so the settings are fetched fresh rather
        /// than stored in a field.
        /// </summary>
        private AttainSettings AttainSettings => _attainSettingsProviderFactory.Value.Get();

        public IndividualsUtilityService(
            CoreDependencies coreDependencies,
            ExportFactory<IAttainSettingsProvider> attainSettingsProviderFactory
        )
        : base(coreDependencies)
        {
            _attainSettingsProviderFactory = attainSettingsProviderFactory;
        }

        [LogBefore("get individual #{id}")]
        public async Task<IndModel> GetAsync(int id)
        {
            // GetInd runs synchronously, so the returned task has already completed.
            return await Task.FromResult(GetInd(id));
        }

        [LogBefore("get individual #{id}")]
        public IndModel GetInd(int id)
        {
            // The stopwatch restarts after each stage, so each figure in output is that stage's
            // own time, not a running total.
            var sw = new Stopwatch();
            sw.Start();
            var output = "";
            var acc = AccountContext.Current;
            output += $"GetInd[AccContext]: {sw.ElapsedMilliseconds} ms; ";
            sw.Restart();

            // Access is checked before the database is queried, so a caller without permission
            // cannot learn whether the id exists.
            if (!Utility.Security.HasAccessToIndividual(new[] { id }))
            {
                throw new AttainException("Insufficient permissions to get the Individual.");
            }

            // SingleOrDefault throws if more than one row matches; no match becomes an
            // AttainException naming the id.
            var ind = Db.Set<CORInd>().Where(x => x.Id == id)
                .Include(x => x.Accounts)
                .Include(x => x.Status).ThenInclude(s => s.Subject)
                .Include(x => x.ItemType).ThenInclude(t => t.Subject)
                .Include(x => x.IndToDepartment)
                .SingleOrDefault() ?? throw new AttainException($"Individual #{id} not found.");

            var model = ind.ToModel(Db);
            output += $"GetInd[IndModel]: {sw.ElapsedMilliseconds} ms; ";
            sw.Restart();

            // Each helper fills part of model and returns a timing fragment that is appended to
            // output; these three and bonuses always run, whatever features are on.
            output += TryGetDirectManagerInfo(model, acc.IndividualId, ref sw);
            output += TryGetDefaultSettings(model, ref sw);
            output += TryGetLinkedAccount(model, ind, ref sw);

            // Achievements, colleagues, and hyperlinks with attachments are only added when the
            // service has the matching feature.
            if (AccountContext.Service.HasFeature((int)FeatureType.LinkedAchievementsEnabled))
            {
                output += TryGetLinkedAchievements(model, ref sw);
            }
            if (AccountContext.Service.HasFeature((int)FeatureType.LinkedIndividualsEnabled))
            {
                output += TryGetLinkedIndividuals(model, ref sw);
            }
            if (AccountContext.Service.HasFeature((int)FeatureType.IndividualAttachmentsEnabled))
            {
                output += TryGetIndividualHyperlinks(model, ref sw);
                output += TryGetIndividualAttachments(model, ref sw);
            }
            output += TryGetBonuses(model, ref sw);
            Log.Info(output);

            return model;
        }

        [LogBefore("get history of individual #{indId}")]
        public async Task<ICollection<CoreItemHistoryModel>> GetIndHistoryAsync(int indId, bool showHidden = false, ICollection<string>? fields = null)
        {
            var history = new List<CoreItemHistoryModel>();

            // Status and type titles for the "ind" subject are loaded once and passed to every
            // history row's mapping.
            var statuses = await Db.Set<REFStatus>().Where(x => x.Subject.InternalRef == "ind")
                .Select(x => new StaItemModel { Id = x.Id, Title = x.Title }).ToListAsync();
            var types = await Db.Set<REFType>().Where(x => x.Subject.InternalRef == "ind")
                .Select(x => new TypItemModel { Id = x.Id, Title = x.Title }).ToListAsync();

            CORIndHistory? prevItem = null;
            // When showHidden is true, the Hidden filter passes every row.
            foreach (var item in await Db.Set<CORIndHistory>().Where(i => (i.Hidden == false || showHidden) && i.Id == indId).OrderBy(i => i.Version).ToListAsync())
            {
                // Each row is mapped together with the row before it (prevItem), so a change is
                // found by comparing consecutive rows; the first row gets null.
                var models = item.ToModel(prevItem, statuses, types, modifiedBy =>
                {
                    return Db.GetIndNameByAccId(modifiedBy);
                });
                if (models != null)
                {
                    history.AddRange(models);
                }

                prevItem = item;
            }

            //add history of manager changes
            CORIndToIndHistory? prevLinkHistory = null;

            // Both sides are cast to int, so the role whose Mask equals the Manager value is
            // found.
            var managerRole = await Db.Set<SECRole>().FirstOrDefaultAsync(r => (int)r.Mask == (int)Role.Manager);
            // If no manager role exists, the id becomes 0, and only link rows with RoleId 0 would
            // match.
            int managerRoleId = managerRole?.Id ?? 0;
            var ind2inds = await Db.Set<CORIndToIndHistory>().Where(h => (h.Hidden == false || showHidden) && (h.ChildId == indId) && (h.RoleId == managerRoleId))
                .OrderBy(h => h.Id)
                .ThenBy(h => h.Version)
                .ToListAsync();

            //Get indNames
            var indIds = ind2inds.Select(h => h.ParentId == indId ? h.ChildId : h.ParentId);
            // Rows are filtered by ChildId, so the other side is normally ParentId; for a row with
            // ChildId 7 and ParentId 12, the name of person 12 is loaded.
            var indNames = await Db.Set<CORInd>().Where(i => indIds.Contains(i.Id)).ToDictionaryAsync(i => i.Id, i => i.GetIndTitle());

            //Get accNames
            var modifiedByAccIds = ind2inds.Select(h => h.ModifiedBy).Distinct().ToList();

            // An editor's account linked to a person shows that person's title; otherwise it shows
            // the login.
            var accountsViaAccName = await Db.Set<CORAccount>().Include(a => a.Ind)
                .Where(a => modifiedByAccIds.Contains(a.Id))
                .ToDictionaryAsync(a => a.Id, a => (a.IndId != null && a.Ind != null ? a.Ind.GetIndTitle() : a.Login));

            // For example, if ModifiedBy ids are {4, 9} and only account 4 exists, then 9 is left
            // over.
            var remainingIds = modifiedByAccIds.Except(accountsViaAccName.Select(x => x.Key)).ToList();

            // Leftover ids map to "Unknown", so every ModifiedBy value has an entry when the rows
            // are mapped below.
            accountsViaAccName = accountsViaAccName
                .Concat(remainingIds.Select(x => new KeyValuePair<int, string>(x, "Unknown")))
                .ToDictionary(x => x.Key, y => y.Value);

            foreach (var item in ind2inds)
            {
                // Link rows are sorted by Id, then Version, so prevLinkHistory is the previous
                // version when consecutive rows share an Id.
                var models = item.ToModel(indId, prevLinkHistory, indNames, accountsViaAccName);
                if (models != null)
                {
                    history.AddRange(models);
                }
                prevLinkHistory = item;
            }

            return history.ToList();
        }

        [LogBefore("set the active property to '{active}' for the account associated with ind #{indId}.")]
        public async Task<IndModel> SetAccountActiveAsync(int indId, bool active)
        {
            // The feature is validated before anything is loaded, so nothing changes without it.
            AccountContext.Service.ValidateFeature((int)FeatureType.IndividualEdit);
            // The person is loaded with status, type and accounts, so the ToModel call at the end
            // can run on this same entity.
            var account = Db
                .Set<CORAccount>()
                .Include(x => x.Ind).ThenInclude(x => x.Status)
                .Include(x => x.Ind).ThenInclude(x => x.ItemType)
                .Include(x => x.Ind).ThenInclude(x => x.Accounts)
                .FirstOrDefault(x => x.IndId == indId);
            if (account == null)
            {
                throw new AttainException($"No account found for individual #{indId}.");
            }

            account.Active = active;
            Db.Set<CORAccount>().Update(account);
            // Changes are saved before the cache is touched, so the cache step only runs after a
            // successful save.
            await Db.SaveChangesAsync();

            if (!active)
            {
                // Deactivation calls Cache.Get on key expire-{account.Id}, with a factory
                // returning the account's UniqueId and AttainCache.EvictInterval.
                Cache.Get<string>($"expire-{account.Id}", () => account.UniqueId.ToString(), AttainCache.EvictInterval);
            }
            else
            {
                // Activation evicts the same key that deactivation uses, so the two branches
                // always work on one entry per account.
                Cache.Evict($"expire-{account.Id}");
            }
            return account.Ind.ToModel(Db);
        }

        public async Task<ICollection<IndWithInfoModel>> GetAllActiveIndividuals()
        {
            // Uses the same query and ordering as GetAllActiveIndividualsAsync; Accounts are
            // included so ToItemWithColor can read them.
            var result = await Db.Set<CORInd>()
                            .Include(x => x.Status)
                            .Include(x => x.Accounts)
                            .Where(x => x.Status.Open)
                            .OrderBy(x => x.LastName)
                            .ThenBy(x => x.FirstName)
                            .ToListAsync()
                            ;
            // The list is already built, so Task.FromResult only wraps it in a completed task.
            return await Task.FromResult(result.Select(x => x.ToItemWithColor()).ToList());
        }

        public async Task<ICollection<IndWithInfoModel>> GetAllActiveIndividualsAsync()
        {
            var result = await Db.Set<CORInd>()
                .Include(x => x.Status)
                .Include(x => x.Accounts)
                .Where(x => x.Status.Open)
                .OrderBy(x => x.LastName)
                .ThenBy(x => x.FirstName)
                .ToListAsync();
            // Each open person is mapped with ToItemWithColor, keeping the last-name, first-name
            // order of the query.
            return result.Select(x => x.ToItemWithColor()).ToList();
        }
    }
}
