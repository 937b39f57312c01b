/*
 * Runtime Entity Framework context for the hub. It extends the shared AttainDbContext with the
 * hub's storage mappings added to the general ones, and it targets SQL Server through
 * OnConfiguring.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract;
using Attain.Storage;
using Attain.Storage.Contract;

namespace Attain.Module.Hub.Storage;

[Export]
public class HubDbContext : AttainDbContext
{
    /// <summary>
    /// Each hub mapping is wrapped in a new Lazy that defers to it so it fits the base type. Union
    /// compares Lazy objects by reference.
    /// </summary>
    public HubDbContext(
        IStorageConnection connection,
        IEnumerable<Lazy<IHubStorageMapping>> storageMappings,
        IEnumerable<Lazy<IAttainStorageMapping>> attainStorageMappings,
        IAccountContext accountContext)
        : base(connection, 
            storageMappings
                .Select(x => new Lazy<IAttainStorageMapping>(() => x.Value))
                .Union(attainStorageMappings),
            accountContext)
    { }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Migrations for this context are looked up in the hub assembly.
        optionsBuilder.UseSqlServer(Connection?.GetConnectionString("AttainDbContext"), options =>
        {
            options.MigrationsAssembly("Attain.Module.Hub");
        });
    }
}
