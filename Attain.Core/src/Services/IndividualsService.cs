/*
 * Request-scoped core service for individuals. Most members forward unchanged to
 * Utility.Individuals. The list and fetch methods build their query through
 * Utility.Security.IndListQuery, which also yields the total count, and then map rows in memory
 * using Db. GetNestedAsync turns flat rows into a tree. The Task.FromResult wrappers, and
 * GetNestedAsync, which has no await, complete synchronously.
 */
using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Services;

[ServiceExport(typeof(IIndividualsService), typeof(ICoreService), DependencyScope.RequestScoped), ServiceFilter]
public class IndividualsService(CoreDependencies coreDependencies) : CoreService(coreDependencies), IIndividualsService
{
    [LogBefore("get individual #{id}")]
    public async Task<IndModel> GetAsync(int id)
    {
        return await Utility.Individuals.GetAsync(id);
    }

    [LogBefore("create new individual")]
    public async Task<IndItemModel> CreateAsync(IndModel coreItem, bool indActive, bool recalcSecurity = true)
    {
        return await Utility.Individuals.CreateAsync(coreItem, indActive, recalcSecurity);
    }

    [LogBefore("get a list of individuals with parameters take='{take}' skip='{skip}'")]
    public async Task<PageableListModel<IndItemModel>> GetListAsync(FilterModel filter, int skip = 0, int take = int.MaxValue)
    {
        // IndListQuery hands back the total through the out parameter. If the query is null, Items
        // is null while Count and CountAll still carry that total.
        var query = Utility.Security.IndListQuery(out int count, filter, skip, take);
        // ToList runs the query first, so the ToItemModel mapping, which takes Db, happens on
        // loaded rows.
        var Items = query?.ToList().Select(x => x.ToItemModel(Db)).ToList();

        return await Task.FromResult(new PageableListModel<IndItemModel> { Items = Items, Count = count, CountAll = count });
    }

    [LogBefore("fetch individuals with parameters take='{take}' skip='{skip}'")]
    public async Task<PageableListModel<CacheIndModel>> FetchIndividualsAsync(FilterSyncModel filter, int skip = 0, int take = int.MaxValue)
    {
        // Looks up the saved sync time for an id in filter.Individuals. It yields null when the
        // dictionary is null or has no entry for that id.
        System.DateTime? syncTime(int id) => filter.Individuals != null && filter.Individuals.TryGetValue(id, out var saved) ? (System.DateTime?)saved : null;

        var query = Utility.Security.IndListQuery(out int count, filter, skip, take);
        var Items = query?.ToList().Select(x => x.ToCacheIndModel(Db, syncTime(x.Id))).ToList();

        return await Task.FromResult(new PageableListModel<CacheIndModel> { Items = Items, Count = count, CountAll = count });
    }

    [LogBefore("get individual nested data")]
    public async Task<NestedModel> GetNestedAsync(FilterModel filter, int parentId, int skip = 0, int take = int.MaxValue, int? level = null)
    {
        var count = 0;
        // A parentId of 0 or less loads paged roots and fills count. A positive parentId loads
        // that branch, with level and without skip or take, so count stays 0.
        var dbItms = parentId <= 0
            ? Utility.Security.IndNestedRootsQuery(out count, filter, skip, take).ToList()
            : Utility.Security.IndNestedBranchQuery(parentId, level, filter).ToList();

        // Level 1 means only the direct children of parentId are kept.
        if (level == 1) dbItms = dbItms.Where(x => x.DirectParentId == parentId).ToList();

        var mappedItms = dbItms.Select(x =>
        {
            // An open status whose linked account is inactive shows as orange. AccountActive must
            // be exactly false, so a null account keeps the status's own colour; for example,
            // StatusOpen true with AccountActive null gives x.StatusColor.
            var statusColor = x.StatusOpen && x.AccountActive == false ? "orange" : x.StatusColor;
            // CountOfChildId and HasChildren are 0/1 flags, not counts. Expanded is true only for
            // branch loads with no level or a level of 999 or more; for example, parentId 5 with
            // level 2 gives false.
            return new CoreItemNestedModel
            {
                Id = x.Id,
                ParentId = x.DirectParentId ?? 0,
                Level = x.Level,
                Status = new StaItemModel { Id = x.StatusId, Color = statusColor, Title = x.StatusTitle, Active = x.StatusOpen },
                Title = x.Title,
                StatusColor = statusColor,
                ItemType = new TypItemModel { Id = x.TypeId, Title = x.TypeTitle, Type = "ind" },
                Type = "ind",
                Unsecured = !x.Secured,
                Visibility = x.Filtered ? VisibilityType.Visible : VisibilityType.Contextual,
                CountOfChildId = x.HasAnyFilteredChildren ? 1 : 0,
                HasChildren = x.HasAnyFilteredChildren ? 1 : 0,
                Expanded = parentId > 0 && (!level.HasValue || level >= 999),
                PrimaryInds = x.ToPrimaryInds(Db),
                LinkedAccount =
                {
                    AccId = x.AccountId ?? 0,
                    Active = x.AccountActive ?? false
                }
            };
        }).ToList();

        // Links level lvl to level lvl+1 by ParentId, starting at 1. The loop stops at the first
        // level with no items; for example, rows at levels 1, 2 and 3 take two linking passes and
        // stop when level 4 is empty.
        var lvl = 1;
        while (true)
        {
            var lastLevelItems = mappedItms.Where(x => x.Level == lvl);
            var nextLevelItems = mappedItms.Where(x => x.Level == lvl + 1);

            if (nextLevelItems.Count() > 0)
                foreach (var itm in lastLevelItems)
                    itm.Children.AddRange(nextLevelItems.Where(x => x.ParentId == itm.Id));
            else break;

            lvl++;
        }

        // Only level-1 items whose ParentId equals parentId come back at the top; deeper items are
        // reached through Children. A root with no DirectParentId maps to ParentId 0, so it
        // matches parentId 0.
        return new NestedModel
        {
            Items = mappedItms.Where(x => x.Level == 1 && x.ParentId == parentId).ToList(),
            Count = count,
            CountAll = count
        };
    }


    [LogBefore("update individual #{model.Id}")]
    public async Task<UpdateModel<IndModel>> UpdateAsync(IndModel model)
    {
        return await Utility.Individuals.UpdateAsync(model);
    }

    [LogBefore("set account of individual #{indId} to active '{active}'")]
    public async Task<IndModel> SetAccountActiveAsync(int indId, bool active)
    {
        return await Utility.Individuals.SetAccountActiveAsync(indId, active);
    }

    [LogBefore("get all active individuals")]
    public async Task<ICollection<IndWithInfoModel>> GetAllActiveIndividualsAsync()
    {
        return await Utility.Individuals.GetAllActiveIndividualsAsync();
    }

    [LogBefore("get a page of active individuals with parameters take='{take}' skip='{skip}'")]
    public async Task<ICollection<IndWithInfoModel>> GetActiveIndividualsPagedAsync(int skip = 0, int take = 50, string keyword = null)
    {
        return await Utility.Individuals.GetActiveIndividualsPagedAsync(skip, take, keyword);
    }

    [LogBefore("get a page of active accounts and individuals with parameters take='{take}' skip='{skip}'")]
    public async Task<ICollection<IndWithInfoModel>> GetAllActiveAccountsAndIndividualsAsync(int skip = 0, int take = 50, string keyword = null)
    {
        return await Utility.Individuals.GetAllActiveAccountsAndIndividualsAsync(skip, take, keyword);
    }

    [LogBefore("get print data of individual #{indId}")]
    public async Task<IndPrintModel> GetPrintDataAsync(int indId)
    {
        return await Utility.Individuals.GetPrintDataAsync(indId);
    }

    [LogBefore("get default individual")]
    public async Task<IndModel> GetDefaultAsync(bool manualLockTime = true)
    {
        return await Utility.Individuals.GetDefaultAsync(manualLockTime);
    }

    [LogBefore("get nested layout modes for individuals")]
    public ICollection<ModeModel> GetNestedLayoutModes()
    {
        // The one synchronous member here: it returns the utility's collection directly.
        return Utility.Individuals.GetNestedLayoutModes();
    }
}
