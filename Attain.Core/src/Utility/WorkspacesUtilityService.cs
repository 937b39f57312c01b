/*
 * Lists workspaces and fetches a single active one. Unless the current account has the alpha
 * release feature, non-production workspaces are hidden. Both queries start from CORWorkspace in
 * Db, apply the same feature filter and map each entity to WorkspaceItemModel. The async list
 * method just wraps the synchronous one.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    /// <summary>
    /// Provides workspace functionality to external parties.
    /// </summary>
    [ServiceExport(typeof(IWorkspacesUtilityService), typeof(IUtilityService))]
    public class WorkspacesUtilityService : UtilityService, IWorkspacesUtilityService
    {
        public WorkspacesUtilityService(CoreDependencies coreDependencies) : base(coreDependencies) { }

        /// <inheritdoc/>
        public async Task<PageableListModel<WorkspaceItemModel>> GetListAsync(int skip = 0, int take = int.MaxValue, bool includeInactive = false)
        {
            return await Task.FromResult(GetList(skip, take, includeInactive));
        }

        /// <inheritdoc/>
        [LogBefore("list of workspaces")]
        public PageableListModel<WorkspaceItemModel> GetList(int skip = 0, int take = int.MaxValue, bool includeInactive = false)
        {
            // When includeInactive is true the predicate always holds, so inactive rows are kept.
            var q = Db.Set<CORWorkspace>().Where(x => includeInactive || x.Active);

            // Without the feature, a workspace must both be flagged Production and be of type
            // Production.
            if (!AccountContext.Service.HasFeature((int)FeatureType.AlphaReleaseMode))
                q = q.Where(x => x.Production && x.Type == WorkspaceType.Production);

            // Ordering by title before paging keeps pages stable; for example, skip 10 and take 5
            // give the 11th to 15th titles. The rows are loaded before Select, so ToItemModel runs
            // in memory.
            var models = q
                .OrderBy(x => x.Title)
                .Skip(skip)
                .Take(take)
                .ToList()
                .Select(x => x.ToItemModel())
                .ToList();

            // Count is the size of this page, while CountAll queries q again without paging,
            // giving the total after all filters.
            return new PageableListModel<WorkspaceItemModel>()
            {
                Items = models,
                Count = models.Count(),
                CountAll = q.Count()
            };
        }

        /// <inheritdoc/>
        public async Task<WorkspaceItemModel> GetIfActiveAsync(int workspaceId)
        {
            var q = Db.Set<CORWorkspace>().Where(x => x.Active && x.Id == workspaceId);

            if (!AccountContext.Service.HasFeature((int)FeatureType.AlphaReleaseMode))
                q = q.Where(x => x.Production && x.Type == WorkspaceType.Production);

            // Null when the id is missing, inactive or filtered out by the feature check.
            return (await q.FirstOrDefaultAsync())?.ToItemModel();
        }
    }
}
