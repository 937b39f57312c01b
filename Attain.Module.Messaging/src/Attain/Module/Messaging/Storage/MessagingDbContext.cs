/*
 * Builds the module's EF Core context on the shared Attain base, merging the module's own storage
 * mappings with the common ones and pointing SQL Server at the AttainDbContext connection string.
 */
using Attain.Contract;
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace Attain.Module.Messaging.Storage;

[Export(DependencyScope.Scoped)]
public class MessagingDbContext : AttainDbContext
{
    /// <summary>
    /// Each messaging mapping is wrapped in a new Lazy that defers to the original so it fits the
    /// IAttainStorageMapping sequence. Union drops only repeated instances, so none of these fresh
    /// wrappers are removed.
    /// </summary>
    public MessagingDbContext(
        IStorageConnection connection,
        IEnumerable<Lazy<IMessagingStorageMapping>> storageMappings,
        IEnumerable<Lazy<IAttainStorageMapping>> attainStorageMappings,

        IAccountContext accountContext)
        : base(connection, storageMappings.Select(x => new Lazy<IAttainStorageMapping>(() => x.Value)).Union(attainStorageMappings), accountContext)
    {

    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        var x = typeof(MessagingDbContext).Assembly.FullName;
        // When Connection is null, the ?. operator passes a null connection string, and migrations
        // for this context are looked up in the Attain.Module.Messaging assembly.
        optionsBuilder.UseSqlServer(this.Connection?.GetConnectionString("AttainDbContext"), options =>
        {
            // Specify additional assemblies containing migrations
            options.MigrationsAssembly("Attain.Module.Messaging");
        });
    }
}
