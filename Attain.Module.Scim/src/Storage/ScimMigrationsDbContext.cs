/*
 * Entity Framework Core context for the SCIM module's migrations, wrapping the lazily resolved
 * SCIM storage mappings as base mappings and configuring SQL Server with the named connection
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Module.Scim;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Scim.Storage;

[Export]
public class ScimMigrationsDbContext : StorageContext
{
    public ScimMigrationsDbContext(IStorageConnection connection, IEnumerable<Lazy<IScimStorageMapping>> storageMappings, Attain.Contract.IAccountContext accountContext)
        : base(connection, storageMappings.Select(x => new Lazy<IStorageMapping>(() => x.Value)), accountContext) { }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseSqlServer(Connection?.GetConnectionString("AttainDbContext"), options => {
            // Migrations for this context are kept in the Attain.Module.Scim assembly.
            options.MigrationsAssembly("Attain.Module.Scim");
        });
}
