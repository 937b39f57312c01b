/*
 * Same construction as AiCoreService: an abstract base over the AI database context, built from
 * AiCoreDependencies and implementing IAiCoreUtilityService.
 */
using Attain.Module.AI.Contract;
using Attain.Module.AI.Storage;
using Attain.Contract;
using Attain.Core.Contract;

namespace Attain.Module.AI.Core
{
    public abstract class AiCoreUtilityService : AttainModuleService<AiAttainDbContext>, IAiCoreUtilityService
    {
        protected AiCoreUtilityService(AiCoreDependencies coreDependencies) : base(coreDependencies)
        {
        }
    }
}
