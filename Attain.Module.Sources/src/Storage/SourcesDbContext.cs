/*
 * Provides a transient EF Core context for the Sources module that merges the module's own storage
 * mappings with the shared Attain mappings and connects to SQL Server.
 */
using Attain.Contract;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Sources.Storage;

[Export(DependencyScope.Transient)]
public class SourcesDbContext : AttainDbContext
{
    /// <summary>
    /// Each module mapping is rewrapped in a new Lazy of the base mapping type so that both
    /// sequences share one element type. The mapping is still built only when Value is first read.
    /// Union compares Lazy objects by reference.
    /// </summary>
    public SourcesDbContext(IStorageConnection connection, IEnumerable<Lazy<ISourcesStorageMapping>> storageMappings, IEnumerable<Lazy<IAttainStorageMapping>> attainStorageMappings, IAccountContext accountContext)
        : base(connection, storageMappings.Select(x => new Lazy<IAttainStorageMapping>(() => x.Value)).Union(attainStorageMappings), accountContext)
    { }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Uses the "AttainDbContext" connection string and stores migrations in the module's own
        // assembly.
        optionsBuilder.UseSqlServer(Connection?.GetConnectionString("AttainDbContext"), options =>
        {
            options.MigrationsAssembly("Attain.Module.Sources");
        });
    }
}
