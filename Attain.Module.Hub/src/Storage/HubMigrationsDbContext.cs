/*
 * Context used for hub migrations and seeding. It maps only the hub storage mappings and uses the
 * same connection string and migrations assembly as HubDbContext. After the base model is built,
 * it ignores every entity type outside the hub entities namespace.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Hub.Storage;

[Export]
public class HubMigrationsDbContext : StorageContext
{
    public HubMigrationsDbContext(
        IStorageConnection connection,
        IEnumerable<Lazy<IHubStorageMapping>> storageMappings,
        IAccountContext accountContext)
        : base(connection, 
            storageMappings.Select(x => new Lazy<IStorageMapping>(() => x.Value)),
            accountContext)
    { }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlServer(Connection?.GetConnectionString("AttainDbContext"), options =>
        {
            options.MigrationsAssembly("Attain.Module.Hub");
        });
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // A null Namespace (global namespace) also counts as not starting with the prefix, because
        // the result is compared to true. The list is materialized before Ignore runs, so the
        // model is not changed while it is being enumerated.
        var unknownDHEntityTypes = modelBuilder.Model.GetEntityTypes()
                                                     .Where(e => e.ClrType.Namespace?.StartsWith("Attain.Module.Hub.Storage.Entities") != true)
                                                     .Select(e => e.ClrType)
                                                     .ToList();

        foreach (var entityType in unknownDHEntityTypes)
        {
            modelBuilder.Ignore(entityType);
        }
    }
}
