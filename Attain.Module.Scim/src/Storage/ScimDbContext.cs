/*
 * Gives the SCIM module an Entity Framework Core context on SQL Server whose model draws on both
 * the SCIM storage mappings and the shared Attain ones, with migrations kept in this module's
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Contract;
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Scim.Storage
{
    [Export]
    public class ScimDbContext : AttainDbContext
    {
        /// <summary>
        /// Each SCIM mapping is rewrapped in a new Lazy, so the wrapped mapping is only resolved
        /// when the base context first reads that value.
        /// </summary>
        public ScimDbContext(IStorageConnection connection, IEnumerable<Lazy<IScimStorageMapping>> storageMappings, IEnumerable<Lazy<IAttainStorageMapping>> attainStorageMappings, IAccountContext accountContext) : base(connection, storageMappings.Select(x => new Lazy<IAttainStorageMapping>(() => x.Value)).Union(attainStorageMappings), accountContext)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlServer(Connection?.GetConnectionString("AttainDbContext"),
                options => options.MigrationsAssembly(typeof(ScimDbContext).Assembly.GetName().Name));
        }
    }
}
