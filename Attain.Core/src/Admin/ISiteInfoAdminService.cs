/*
 * Contract with a single cancellable call, GetSiteInfoAsync, which returns a SiteInfoModel.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Threading.Tasks;

namespace Attain.Core.Admin
{
    public interface ISiteInfoAdminService : IAdminService, IServiceWithCache
    {
        Task<SiteInfoModel> GetSiteInfoAsync(System.Threading.CancellationToken cancellationToken);
    }
}
