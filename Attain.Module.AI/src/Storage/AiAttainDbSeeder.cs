using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;

namespace Attain.Module.AI.Storage;

[Export(typeof(IStorageSeeder))]
[Export(typeof(AiAttainDbSeeder))]
public class AiAttainDbSeeder : IStorageSeeder
{
	private readonly SeedDataProviderFactory _factory;

	public AiAttainDbSeeder(SeedDataProviderFactory factory)
	{
		_factory = factory;
	}

	public Type StorageContextType => typeof(AiAttainMigrationsDbContext);

	public void Seed(StorageContext db)
	{
		// resolve seed data provider,
		// if the seed provider is matched in this module's context,
		// seed the data.
		foreach (var provider in _factory.GetAllProviders().Where(p => db.Model.FindEntityType(p.GetEntityType()) != null))
		{
			WriteConsole.Info($"Seeding '{provider.GetEntityType().Name}'...");
			provider.Seed(db);
		}
	}
}
