/*
 * Same shape as HubCoreService: an abstract AttainModuleService over HubDbContext built from the
 * shared Hub dependency bundle.
 */
using Attain.Core.Contract;
using Attain.Module.Hub.Storage;

namespace Attain.Module.Hub.Core
{
    public abstract class HubCoreUtilityService : AttainModuleService<HubDbContext>, IHubCoreUtilityService
    {
        public HubCoreUtilityService(HubCoreDependencies coreDependencies) : base(coreDependencies)
        {

        }
    }
}
