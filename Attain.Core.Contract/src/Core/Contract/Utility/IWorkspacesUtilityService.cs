/*
 * Declares paged workspace listing in both forms and an async lookup of one workspace by id.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Utility
{
    public interface IWorkspacesUtilityService : IUtilityService, IServiceWithCache
    {
        /// <summary>
        /// Because skip defaults to 0 and take to int.MaxValue, a call without arguments requests
        /// every item starting from the first.
        /// </summary>
        Task<PageableListModel<WorkspaceItemModel>> GetListAsync(int skip = 0, int take = int.MaxValue, bool includeInactive = false);
        PageableListModel<WorkspaceItemModel> GetList(int skip = 0, int take = int.MaxValue, bool includeInactive = false);
        Task<WorkspaceItemModel> GetIfActiveAsync(int workspaceId);
    }
}
