/*
 * Base for Hangfire background processes that run on a fixed positive check interval: Execute
 * hands each call to the subclass's OnExecute, except once shutdown is requested, when it instead
 * deletes this server's hash from job storage under the key the subclass's FormatHashKey builds.
 */
namespace Attain.Api.Configuration.Hangfire;

using System;
using System.Diagnostics.CodeAnalysis;
using global::Hangfire.Server;

public abstract class AttainBackgroundProcess : IAttainBackgroundProcess
{
    protected AttainBackgroundProcess(TimeSpan checkInterval)
    {
        if (checkInterval == TimeSpan.Zero)
        {
            throw new ArgumentException("Check interval must be nonzero value.", nameof(checkInterval));
        }

        // Duration() is the absolute value, so only a negative interval differs from it; for
        // example -5 s becomes 5 s and is rejected.
        if (checkInterval != checkInterval.Duration())
        {
            throw new ArgumentException("Check interval must be positive value.", nameof(checkInterval));
        }

        this.CheckInterval = checkInterval;
    }

    public TimeSpan CheckInterval { get; protected set; }

    public void Execute([NotNull] BackgroundProcessContext context)
    {
        if (context.IsShutdownRequested)
        {
            CleanupState(context);
            return;
        }

        OnExecute(context);
    }

    protected abstract void OnExecute([NotNull] BackgroundProcessContext context);
    protected abstract string FormatHashKey(string id);

    protected void CleanupState(BackgroundProcessContext context)
    {
        using var connection = context.Storage.GetConnection();
        using var transaction = connection.CreateWriteTransaction();
        var hashKey = this.FormatHashKey(context.ServerId);
        transaction.RemoveHash(hashKey);
        transaction.Commit();
    }
}
