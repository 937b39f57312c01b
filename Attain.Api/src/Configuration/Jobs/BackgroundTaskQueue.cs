/*
 * A single-consumer in-process work queue: producers write delegates into an unbounded channel,
 * and QueuedHostedService reads and awaits them one at a time for the life of the host, so a slow
 * item delays every item behind it.
 */
namespace Attain.Api.Configuration.Jobs;

using Attain.Contract.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Channels;

public class BackgroundTaskQueue : IBackgroundTaskQueue
{
    private readonly Channel<Func<CancellationToken, ValueTask>> _queue = Channel.CreateUnbounded<Func<CancellationToken, ValueTask>>();

    public void QueueBackgroundWorkItem(Func<CancellationToken, ValueTask> workItem)
    {
        // The writer of this unbounded channel is never completed, so TryWrite succeeds and its
        // ignored result is always true.
        this._queue.Writer.TryWrite(workItem);
    }

    public async Task<Func<CancellationToken, ValueTask>> DequeueAsync(CancellationToken cancellationToken)
    {
        Func<CancellationToken, ValueTask> workItem = await this._queue.Reader.ReadAsync(cancellationToken);

        return workItem;
    }
}

public class QueuedHostedService : BackgroundService
{
    private readonly IBackgroundTaskQueue _taskQueue;
    private readonly IServiceScopeFactory _scopeFactory;

    public QueuedHostedService(IBackgroundTaskQueue taskQueue, IServiceScopeFactory scopeFactory)
    {
        this._taskQueue = taskQueue;
        this._scopeFactory = scopeFactory;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // Cancellation of stoppingToken while waiting here surfaces as
            // OperationCanceledException outside the try, which ends the loop.
            var workItem = await this._taskQueue.DequeueAsync(stoppingToken);

            try
            {
                await workItem(stoppingToken);
            }
            catch (Exception ex)
            {
                // The scope is created only on failure, resolving ILog for this one message before
                // the loop moves on to the next item.
                using var scope = this._scopeFactory.CreateScope();
                var logger = scope.ServiceProvider.GetRequiredService<ILog>();
                logger.Error(ex, "Error executing queued background work item.");
            }
        }
    }
}
