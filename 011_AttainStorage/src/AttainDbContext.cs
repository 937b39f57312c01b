#nullable enable

using Attain.Accounts.Activities;
using Attain.Accounts.Identities;
using Attain.Acts;
using Attain.Actions;
using Attain.Authenticators;
using Attain.Contract;
using Attain.Contract.Exceptions;
using Attain.Contract.Models;
using Attain.Correspondence;
using Attain.Correspondence.Access;
using Attain.Correspondence.Nests;
using Attain.Custom;
using Attain.Events;
using Attain.Files;
using Attain.Licenses;
using Attain.ObjectRelations;
using Attain.ObjectRelations.Sort;
using Attain.Organizations;
using Attain.References;
using Attain.Statuses;
using Attain.Storage.Contract;
using Attain.Workspaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Attain.Storage;

[Export(DependencyScope.Context)]
public class AttainDbContext : StorageContext
{
    public AttainDbContext(IStorageConnection connection, IEnumerable<Lazy<IAttainStorageMapping>> storageMappings, IAccountContext accountContext)
       : base(connection, storageMappings.Select(x => new Lazy<IStorageMapping>(() => x.Value)), accountContext)
    {

    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlServer(Connection?.GetConnectionString(nameof(AttainDbContext)), options => options.MigrationsAssembly("Attain.Storage"));
    }
}
