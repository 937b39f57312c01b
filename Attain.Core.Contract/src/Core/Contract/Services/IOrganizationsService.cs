/*
 * Reads one organization by id, or a read-only list of units where includeInactive defaults to
 * false.
 */
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface IOrganizationsService : ICoreService, IServiceWithCache
    {
        Task<OrgModel> GetAsync(int id);
        Task<IReadOnlyList<UnitItemModel>> GetListAsync(bool includeInactive = false);
    }
}
