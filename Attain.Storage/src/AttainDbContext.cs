/*
 * Entity Framework context for SQL Server, created once per scope. It adapts the injected Attain
 * mappings to the base storage mapping type and looks up its connection string by its own class
 * name. Migrations are kept in the Attain.Storage assembly.
 */
#nullable enable

using Attain.Contract;
using Attain.Contract.Exceptions;
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Attain.Storage;

[Export(DependencyScope.Scoped)]
public class AttainDbContext : StorageContext
{
    /// <summary>
    /// Each mapping is wrapped in a new Lazy, so the underlying mapping is created only when its
    /// Value is read.
    /// </summary>
    public AttainDbContext(IStorageConnection connection, IEnumerable<Lazy<IAttainStorageMapping>> storageMappings, IAccountContext accountContext)
       : base(connection, storageMappings.Select(x => new Lazy<IStorageMapping>(() => x.Value)), accountContext)
    {

    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlServer(Connection?.GetConnectionString(nameof(AttainDbContext)), options => options.MigrationsAssembly("Attain.Storage"));
    }
}
