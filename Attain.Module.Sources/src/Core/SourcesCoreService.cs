using Attain.Core.Contract;
using Attain.Module.Sources.Storage;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.Sources.Core;

/// <summary>
/// Base class for Sources core services. Provides common dependencies and database access.
/// </summary>
public abstract class SourcesCoreService(SourcesCoreDependencies coreDependencies)
    : AttainModuleService<SourcesDbContext>(coreDependencies),
        ISourcesCoreUtilityService,
        IServiceWithCache
{
    
}
