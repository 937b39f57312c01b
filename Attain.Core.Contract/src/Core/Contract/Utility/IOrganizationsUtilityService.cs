/*
 * Declares two async reads: one organization by id, and a read-only list of units that can include
 * inactive ones and accepts a cancellation token.
 */
namespace Attain.Core.Contract.Utility;

using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public interface IOrganizationsUtilityService : IUtilityService, IServiceWithCache
{
    Task<OrgModel> GetAsync(int id);
    Task<IReadOnlyList<UnitItemModel>> GetOrganizationsAsync(bool includeInactive = false, CancellationToken cancellationToken = default);
}
