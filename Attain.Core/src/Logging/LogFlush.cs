using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Storage.Logging;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract.Logging;

namespace Attain.Core.Logging;

/// <summary>
/// The work LogWriterBase.FlushAsync runs once a batch has been drained: one SaveChanges against
/// the LogsDbContext for the batch, and a per-entry fallback when that SaveChanges hits a
/// non-transient SQL error.
///
/// The log carries AccountId/ProxyId on the row already, so this flush does not need a tenant
/// scope around it.
/// </summary>
internal static class LogFlush
{
    public static async Task PersistBatchAsync(IServiceScopeFactory scopeFactory, IReadOnlyList<LogPayload> batch, CancellationToken ct)
    {
        using var scope = scopeFactory.CreateScope();
        var logsDb = scope.ServiceProvider.GetRequiredService<LogsDbContext>();
        foreach (var payload in batch)
        {
            payload.AddTo(logsDb);
        }

        await logsDb.SaveChangesAsync(ct);
    }

    /// <summary>
    /// We get here only after the bulk save was rejected. Re-try one entry at a time so a single
    /// bad entry can be dropped rather than sinking the whole inbox. Slow, but only runs in
    /// failure recovery.
    /// </summary>
    public static async Task SalvageBatchAsync(IServiceScopeFactory scopeFactory, IReadOnlyList<LogPayload> batch, Exception batchError)
    {
        Console.Error.WriteLine($"log flush hit a non-transient error on a batch of {batch.Count}; isolating bad entries: {batchError}");

        // Persist one entry at a time through a reused one-element array, so no new list is
        // allocated per iteration and the try/catch stays tight around each save.
        var single = new LogPayload[1];
        var dropped = 0;
        foreach (var payload in batch)
        {
            single[0] = payload;
            try
            {
                await PersistBatchAsync(scopeFactory, single, CancellationToken.None);
            }
            catch (Exception ex)
            {
                dropped++;
                Console.Error.WriteLine($"log flush dropped 1 unpersistable entry (kind={payload.Kind}, level={payload.Level}): {ex}");
            }
        }

        if (dropped > 0)
        {
            Console.Error.WriteLine($"log flush dropped {dropped} of {batch.Count} entries after isolation; the remainder were persisted");
        }
    }

    // SQL Server errors that retrying the same INSERT cannot fix (invalid object name, string or
    // binary data truncation, FK violation, duplicate key, NULL constraint, and the like). We
    // don't catch SqlException directly so this file stays provider-agnostic; InnerExceptions
    // are walked too because EF Core wraps provider exceptions.
    static readonly HashSet<int> NonTransientSqlErrors = new() { 207, 208, 245, 515, 547, 2601, 2627, 2628, 8114, 8152 };

    public static bool IsNonTransient(Exception ex)
    {
        for (var current = ex; current != null; current = current.InnerException)
        {
            var number = current.GetType().GetProperty("Number")?.GetValue(current);
            if (number is int code && NonTransientSqlErrors.Contains(code))
            {
                return true;
            }
        }
        return false;
    }
}
