using Attain.Core.Contract;
using Attain.Module.Sources.Storage;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.Sources.Core;

/// <summary>
/// Utility-style Sources core services (validation, conversion, calculation).
/// </summary>
public abstract class SourcesCoreUtilityService : AttainModuleService<SourcesDbContext>,
    ISourcesCoreUtilityService,
    IServiceWithCache
{
    private readonly SourcesDbContext _db;

    /// <summary>Expose the Sources DB context to derived utility services.</summary>
    protected SourcesDbContext Db => _db;

    protected SourcesCoreUtilityService(SourcesCoreDependencies coreDependencies) : base(coreDependencies)
    {
        _db = coreDependencies.AsyncDbFactory.CreateDbContext();
    }
}
