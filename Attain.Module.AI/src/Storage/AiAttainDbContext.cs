/*
 * Runtime EF Core context over one SQL Server database that combines this module's AI mappings
 * with the shared Attain mappings.
 */
using Attain.Contract;
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Module.AI.Storage;

/// <summary>
/// AI mappings are rewrapped as lazy Attain mappings that read the original Value only when needed,
/// then unioned with the Attain ones.
/// </summary>
[Export]
public class AiAttainDbContext(
	IStorageConnection connection,
	IEnumerable<Lazy<IAIStorageMapping>> storageMappings,
	IEnumerable<Lazy<IAttainStorageMapping>> attainStorageMappings,
	IAccountContext accountContext) :
	AttainDbContext(
		connection,
		storageMappings.Select(x => new Lazy<IAttainStorageMapping>(() => x.Value)).Union(attainStorageMappings),
		accountContext)
{
	/// <summary>
	/// Uses the AttainDbContext connection string and looks for migrations in this module's
	/// assembly.
	/// </summary>
	protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
	{
		optionsBuilder.UseSqlServer(Connection?.GetConnectionString("AttainDbContext"), options =>
		{
			options.MigrationsAssembly("Attain.Module.AI");
		});
	}
}
