using Attain.Contract;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Storage;

/// <summary>
/// Storage context of the Help module: the help articles, categories, tags, versions and
/// resources, in their own database (connection string "HelpDbContext").
/// </summary>
[Export]
public class HelpDbContext : StorageContext
{
    public HelpDbContext(
        IStorageConnection connection,
        IEnumerable<Lazy<IHelpStorageMapping>> storageMappings,
        IAccountContext accountContext)
        : base(connection,
            storageMappings.Select(x => new Lazy<IStorageMapping>(() => x.Value)),
            accountContext)
    { }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlServer(Connection?.GetConnectionString(nameof(HelpDbContext)), options =>
        {
            options.MigrationsAssembly("Attain.Module.Help");
        });
    }
}
