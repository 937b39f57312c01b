/*
 * Builds an EF Core context that contains only the Sources module's entities, and SourcesDbSeeder
 * names it as its storage context. It takes only module mappings and uses the same connection
 * string and migrations assembly as SourcesDbContext. After base model building, it removes every
 * entity whose CLR namespace lies outside Attain.Module.Sources.Storage.Entities.
 */
using Attain.Storage.Contract;
using Attain.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;


namespace Attain.Module.Sources.Storage;

[Export]
public class SourcesMigrationsDbContext : StorageContext
{
    public SourcesMigrationsDbContext(IStorageConnection connection, IEnumerable<Lazy<ISourcesStorageMapping>> storageMappings, IAccountContext accountContext)
        : base(connection, storageMappings.Select(x => new Lazy<IStorageMapping>(() => x.Value)), accountContext)
    {
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlServer(Connection?.GetConnectionString("AttainDbContext"), options =>
        {
            options.MigrationsAssembly("Attain.Module.Sources");
        });
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base model must be built first so the mapped entities exist before filtering;
        // filtering earlier would find nothing to remove.
        base.OnModelCreating(modelBuilder);

        // Ignore all entities outside the module's own entities namespace
        var nonSourceTypes = modelBuilder.Model.GetEntityTypes()
            .Where(e => e.ClrType.Namespace?.StartsWith("Attain.Module.Sources.Storage.Entities") != true)
            .Select(e => e.ClrType)
            .ToList();

        // The types are copied to a list before the loop because Ignore changes the model's entity
        // set. A type with no namespace yields null, which is not true, so it is ignored as well.
        foreach (var type in nonSourceTypes)
        {
            modelBuilder.Ignore(type);
        }
    }
}
