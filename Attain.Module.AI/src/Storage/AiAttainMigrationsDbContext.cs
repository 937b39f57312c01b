/*
 * EF Core context for this module's migrations, and the one the seeder targets, that loads only
 * the AI mappings and strips every other entity type from the model.
 */
using Attain.Contract;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Module.AI.Storage;

[Export]
public class AiAttainMigrationsDbContext(
	IStorageConnection connection,
	IEnumerable<Lazy<IAIStorageMapping>> storageMappings,
	IAccountContext accountContext) :
	StorageContext(
		connection,
		storageMappings.Select(x => new Lazy<IStorageMapping>(() => x.Value)),
		accountContext)
{
	protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
	{
		optionsBuilder.UseSqlServer(Connection?.GetConnectionString("AttainDbContext"), options =>
		{
			options.MigrationsAssembly("Attain.Module.AI");
		});
	}

	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
		// The base runs first so that the entity types it registers exist before the filter below
		// drops them.
		base.OnModelCreating(modelBuilder);

		// Ignore any types that aren't part of this module's namespace
		foreach (var type in modelBuilder.Model
			.GetEntityTypes()
			.Where(e => e.ClrType.Namespace?.StartsWith("Attain.Module.AI.Storage") != true)
			.Select(e => e.ClrType)
			.ToList())
		{
			// ToList above snapshots the types first because Ignore edits the model being
			// enumerated; a type with no namespace fails the != true test and is ignored as well.
			modelBuilder.Ignore(type);
		}
	}
}
