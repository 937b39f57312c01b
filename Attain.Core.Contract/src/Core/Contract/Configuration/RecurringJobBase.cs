using System.Diagnostics;
using System.Reflection;
using Attain.Contract.Configuration;
using Attain.Contract.Logging;

namespace Attain.Core.Contract.Configuration ;

/// <summary>
/// Represents a base recurring job.
/// </summary>
public abstract class RecurringJobBase : IRecurringJob
{
    /// <summary>
    /// When overridden in a derived class, executes the job.
    /// </summary>
    protected abstract Task OnExecuteAsync(IRecurringJobProgressHandler progress);

    /// <summary>
    /// Gets the log.
    /// </summary>
    protected ILog Log { get; private set; }

    /// <summary>
    /// Gets or sets the progress handler.
    /// </summary>
    /// <value>The progress handler.</value>
    protected IRecurringJobProgressHandler ProgressHandler { get; private set; }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="RecurringJobBase"/> class.
    /// </summary>
    /// <param name="log">The log.</param>
    /// <param name="progressHandler">The progress handler.</param>
    public RecurringJobBase(ILog log, IRecurringJobProgressHandler progressHandler)
    {
        Log = log;
        ProgressHandler = progressHandler;
    }

    /// <summary>
    /// Executes this instance.
    /// </summary>
    /// <returns></returns>
    public async Task ExecuteAsync()
    {
        var jobName = GetType().Name;
        var jobId   = "(unknown)";
        try
        {
            // ensure credentials in progress handler
            ProgressHandler.EnsureWorkerAccountContext(GetType());
            
            var attribute = GetType().GetCustomAttribute<RecurringJobAttribute>();
            jobId = attribute.JobId;

            Log.Info($"Starting execution of recurring job: {jobName}");
            ProgressHandler.Update("jobId", $"Executing job {jobId}, {jobName}...", jobId);
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            await OnExecuteAsync(ProgressHandler);
            var elapsed = stopWatch.Elapsed;
            Log.Info($"Finished execution of recurring job: {jobName}. Elapsed time: {elapsed}");
        }
        catch (Exception e)
        {
            Log.Error(e, "An error occurred while executing recurring job: {0}.", jobName);
            ProgressHandler.Update("error", $"Error executing job {jobId}: {e.Message}", e);
            throw;
        }
    }
}
