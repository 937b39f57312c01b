/*
 * Seeds the Sources module by running each provider from the factory whose entity type belongs to
 * the given context's model, logging the entity name before each one seeds.
 */
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Sources.Storage;

[Export(typeof(SourcesDbSeeder))]
[Export(typeof(IStorageSeeder))]
public class SourcesDbSeeder : IStorageSeeder
{
    private readonly SeedDataProviderFactory _factory;

    public SourcesDbSeeder(SeedDataProviderFactory factory)
    {
        _factory = factory;
    }

    public Type StorageContextType { get { return typeof(SourcesMigrationsDbContext); } }

    public void Seed(StorageContext db)
    {
        // Providers whose entity is absent from db's model are skipped. When db is
        // SourcesMigrationsDbContext, REFSetting lives in Attain.Storage.Entities and is ignored
        // by that model, so its provider is skipped.
        var providers = _factory.GetAllProviders()
            .Where(p => db.Model.FindEntityType(p.GetEntityType()) != null);

        foreach (var provider in providers)
        {
            System.WriteConsole.Info($"Seeding '{provider.GetEntityType().Name}'...");
            provider.Seed(db);
        }
    }
}
