/*
 * Serves workspace listings by forwarding paging and filter arguments to Utility.Workspaces.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Attain.Core.Services;

[ServiceFilter]
[ServiceExport(typeof(IWorkspacesService), typeof(ICoreService), DependencyScope.Scoped)]
public class WorkspacesService(CoreDependencies coreDependencies)
    : CoreService(coreDependencies), IWorkspacesService
{
    [LogBefore("get a list of workspaces with parameters take='{take}' skip='{skip}', including inactive: {includeInactive}")]
    public async Task<PageableListModel<WorkspaceItemModel>> GetListAsync(
        int skip = 0, int take = int.MaxValue, bool includeInactive = false)
    {
        return await Utility.Workspaces.GetListAsync(skip, take, includeInactive);
    }
}
