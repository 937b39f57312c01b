/*
 * Abstract base that binds Hub services to HubDbContext, handing the shared dependency bundle to
 * AttainModuleService.
 */
using Attain.Core.Contract;
using Attain.Module.Hub.Storage;

namespace Attain.Module.Hub.Core
{
    public abstract class HubCoreService : AttainModuleService<HubDbContext>, IHubCoreUtilityService
    {
        public HubCoreService(HubCoreDependencies coreDependencies) : base(coreDependencies)
        {
            
        }
    }
}
