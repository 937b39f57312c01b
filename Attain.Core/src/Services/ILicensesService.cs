/*
 * Declares enabling or disabling a license by id and listing licenses, which by default leaves out
 * disabled ones.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface ILicensesService : ICoreService, IServiceWithCache
    {
        Task SetLicenseEnabledAsync(int id, bool enabled);

        Task<ICollection<LicenseItemModel>> GetLicensesAsync(bool includeDisabled = false);
    }
}
