using Attain.Storage;

namespace Attain.Module.Hub.Storage;

/// <summary>
/// Contract under which the mappings of the Hub module export themselves: <see cref="HubDbContext"/>
/// takes them beside the Attain mappings, <see cref="HubMigrationsDbContext"/> takes them alone.
/// </summary>
public interface IHubStorageMapping : IAttainStorageMapping
{
}
