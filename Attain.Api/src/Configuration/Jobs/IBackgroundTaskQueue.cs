namespace Attain.Api.Configuration.Jobs;

using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Work items queued to run in the background, in order, by the queued hosted service.
/// </summary>
public interface IBackgroundTaskQueue
{
    void QueueBackgroundWorkItem(Func<CancellationToken, ValueTask> workItem);

    Task<Func<CancellationToken, ValueTask>> DequeueAsync(CancellationToken cancellationToken);
}
