/*
 * Seeds the hub database. From the factory's providers it keeps those whose entity type is in the
 * given context's model, and runs each one in turn after logging its entity name.
 */
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Contract;

namespace Attain.Module.Hub.Storage;

[Export(typeof(HubDbSeeder))]
[Export(typeof(IStorageSeeder))]
public class HubDbSeeder : IStorageSeeder
{
    private readonly SeedDataProviderFactory _factory;

    public HubDbSeeder(SeedDataProviderFactory factory)
    {
        _factory = factory;
    }

    public Type StorageContextType => typeof(HubMigrationsDbContext);

    public void Seed(StorageContext db)
    {
        // The filter skips providers for entities the context ignores, such as types
        // HubMigrationsDbContext removes. The query runs lazily inside the foreach.
        var seedProviders = _factory.GetAllProviders()
                                     .Where(p => db.Model.FindEntityType(p.GetEntityType()) != null);

        foreach (var provider in seedProviders)
        {
            System.WriteConsole.Info($"Seeding '{provider.GetEntityType().Name}'...");
            provider.Seed(db);
        }
    }
}
