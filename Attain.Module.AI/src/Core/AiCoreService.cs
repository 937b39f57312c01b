/*
 * Abstract base that ties AI services to the shared module service over the AI database context,
 * built from AiCoreDependencies.
 */
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Core
{
    public abstract class AiCoreService : AttainModuleService<AiAttainDbContext>, IAiCoreUtilityService
    {
        protected AiCoreService(AiCoreDependencies coreDependencies)
            : base(coreDependencies)
        {
        }
    }
}
