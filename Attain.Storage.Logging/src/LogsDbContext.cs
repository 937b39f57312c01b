/*
 * Narrows the shared storage context to log mappings and supplies SQL Server options when EF Core
 * first configures the context.
 */
using Attain.Contract;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Storage.Logging
{
    [Export(DependencyScope.Scoped)]
    public class LogsDbContext : StorageContext
    {
        /// <summary>
        /// Each log mapping is rewrapped lazily, so none is created before the base context reads
        /// it.
        /// </summary>
        public LogsDbContext(IStorageConnection connection, IEnumerable<Lazy<ILogsStorageMapping>> storageMappings, IAccountContext accountContext)
            : base(connection, storageMappings.Select(x => new Lazy<IStorageMapping>(() => x.Value)), accountContext)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlServer(Connection?.GetConnectionString("LogsDbContext"), options =>
            {
                // Null extra error numbers keep only the provider's default transient errors, and
                // waits between attempts are capped at ten seconds.
                options
                    .MigrationsAssembly("Attain.Storage.Logging")
                    .EnableRetryOnFailure(maxRetryCount: 5, maxRetryDelay: TimeSpan.FromSeconds(10), errorNumbersToAdd: null);
            });
        }
    }
}
