/*
 * Builds the runtime EF Core context from the communication storage mappings together with the
 * general Attain mappings, on the SQL Server database named by the "AttainDbContext" connection
 * string.
 */
using Attain.Contract;
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Module.Communication.Storage
{
    [Export]
    public class CommunicationDbContext : AttainDbContext
    {
        public CommunicationDbContext(
            IStorageConnection connection,
            IEnumerable<System.Lazy<ICommunicationStorageMapping>> storageMappings, IEnumerable<System.Lazy<IAttainStorageMapping>> attainStorageMappings,
            IAccountContext accountContext)
            : base(
                   connection,
                   storageMappings.Select(x => new System.Lazy<IAttainStorageMapping>(() => x.Value)).Union(attainStorageMappings),
                   accountContext)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            var assemblyName = typeof(CommunicationDbContext).Assembly.FullName;
            // Migrations for this context are looked up in the communication module's assembly,
            // not the one defining the base context.
            optionsBuilder.UseSqlServer(Connection.GetConnectionString("AttainDbContext"), options => options.MigrationsAssembly("Attain.Module.Communication"));
        }
    }
}
