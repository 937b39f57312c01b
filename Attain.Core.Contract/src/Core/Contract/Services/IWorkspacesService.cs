/*
 * Declares workspace listing: with skip 0 and take int.MaxValue as defaults, a call with no
 * arguments asks for every row from the start, and inactive ones are excluded by default.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Services;

public interface IWorkspacesService : ICoreService, IServiceWithCache
{
	Task<PageableListModel<WorkspaceItemModel>> GetListAsync(int skip = 0, int take = int.MaxValue, bool includeInactive = false);
}
