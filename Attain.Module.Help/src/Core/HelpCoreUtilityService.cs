using Attain.Core.Contract;
using Attain.Module.Help.Storage;

namespace Attain.Module.Help.Core;

/// <summary>
/// Base of the utility services of the Help module.
/// </summary>
public abstract class HelpCoreUtilityService : AttainModuleService<HelpDbContext>, IHelpCoreUtilityService
{
    protected HelpCoreUtilityService(HelpCoreDependencies coreDependencies) : base(coreDependencies)
    {
    }
}
