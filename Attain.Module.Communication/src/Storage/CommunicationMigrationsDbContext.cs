/*
 * Defines the EF Core context used for communication migrations, built only from the communication
 * storage mappings. After the base model is built, it strips every entity type outside the
 * communication entities namespace, so the migrations cover only this module's tables.
 */
using Attain.Contract;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Module.Communication.Storage
{
    [Export]
    public class CommunicationMigrationsDbContext : StorageContext
    {
        public CommunicationMigrationsDbContext(
            IStorageConnection connection,
            IEnumerable<Lazy<ICommunicationStorageMapping>> storageMappings,
            IAccountContext accountContext)
            : base(
                   connection,
                   storageMappings.Select(x => new Lazy<IStorageMapping>(() => x.Value)),
                   accountContext)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Unlike the runtime context, a null Connection here yields a null connection string
            // instead of throwing immediately.
            optionsBuilder.UseSqlServer(Connection?.GetConnectionString("AttainDbContext"), options => options.MigrationsAssembly("Attain.Module.Communication"));
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // This must run after base.OnModelCreating so the entities it added are present to be
            // filtered. A type whose namespace is null gives a null comparison, which is not true,
            // so it is ignored as well.
            modelBuilder.Model.GetEntityTypes()
                              .Where(e => e.ClrType.Namespace?.StartsWith($"{nameof(Attain)}.{nameof(Module)}.{nameof(Communication)}.{nameof(Storage)}.Entities") != true)
                              .Select(e => e.ClrType)
                              .ToList()
                              .ForEach(t => modelBuilder.Ignore(t));
        }
    }
}
