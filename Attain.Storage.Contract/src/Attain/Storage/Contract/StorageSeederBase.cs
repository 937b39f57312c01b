/*
 * Runs each registered seed provider whose entity type is part of the given context's model, one
 * after another in priority order, and stops at the first failure after logging it.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Attain.Contract;

namespace Attain.Storage.Contract;

public abstract class StorageSeederBase(SeedDataProviderFactory factory) : IStorageSeeder
{
    protected readonly SeedDataProviderFactory _factory = factory;

    public abstract Type StorageContextType { get; }

    public virtual void Seed(StorageContext db)
    {
        // Priority comes from AttainDbSeederPriorityAttribute and is 0 when the attribute is
        // absent. Positive priorities run first, then zero, then negative, each group in ascending
        // order: priorities 5, 0, -3, 2 run as 2, 5, 0, -3.
        var seeders = _factory
            .GetAllProviders()
            .Where(p => db.Model.FindEntityType(p.GetEntityType()) is not null)
            .OrderBy(p => (p.GetType().GetCustomAttribute<AttainDbSeederPriorityAttribute>()?.Priority ?? 0) > 0 ? 0 :
                          (p.GetType().GetCustomAttribute<AttainDbSeederPriorityAttribute>()?.Priority ?? 0) == 0 ? 1 : 2)
            .ThenBy(p => p.GetType().GetCustomAttribute<AttainDbSeederPriorityAttribute>()?.Priority ?? 0)
            .ToArray();

        foreach (var provider in seeders)
        {
            var entityName = provider.GetEntityType().Name;

            WriteConsole.Info($"Seeding '{entityName}'...");

            try
            {
                provider.Seed(db);
            }
            catch (Exception ex)
            {
                WriteConsole.Error($"Seeding '{entityName}' FAILED — {ex.GetType().Name}: {ex.GetBaseException().Message}");
                // Rethrowing keeps the original stack trace and skips all remaining providers.
                throw;
            }
        }
    }
}
