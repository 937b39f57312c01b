/*
 * Seeds the communication storage by running every registered seed data provider whose entity type
 * is part of the given context's model. Providers for entities outside that model are skipped.
 */
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;

namespace Attain.Module.Communication.Storage
{
    [Export(typeof(CommunicationDbSeeder))]
    [Export(typeof(IStorageSeeder))]
    public class CommunicationDbSeeder : IStorageSeeder
    {
        private readonly SeedDataProviderFactory _factory;

        public CommunicationDbSeeder(SeedDataProviderFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// This names the migrations context, whose model holds only communication entities.
        /// </summary>
        public Type StorageContextType => typeof(CommunicationMigrationsDbContext);

        public void Seed(StorageContext db)
        {
            // A null result from FindEntityType means the model has no such entity type, which
            // filters out that provider.
            var providers = _factory.GetAllProviders()
                                    .Where(p => db.Model.FindEntityType(p.GetEntityType()) != null);
            foreach (var provider in providers)
            {

                WriteConsole.Info($"Seeding '{provider.GetEntityType().Name}'...");

                provider.Seed(db);

            }
        }
    }
}
