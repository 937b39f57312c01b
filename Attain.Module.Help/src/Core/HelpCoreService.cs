using Attain.Core.Contract;
using Attain.Module.Help.Storage;

namespace Attain.Module.Help.Core;

/// <summary>
/// Base of the services of the Help module.
/// </summary>
public abstract class HelpCoreService : AttainModuleService<HelpDbContext>, IHelpCoreUtilityService
{
    protected HelpCoreService(HelpCoreDependencies coreDependencies) : base(coreDependencies)
    {
    }
}
