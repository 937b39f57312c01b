/*
 * Schedules jobs on two backends: EnqueueFast and the Action overload of EnqueueImportant go to
 * the in-process background task queue, which keeps nothing across restarts, while the
 * expression-based methods persist jobs through Hangfire's current JobStorage. Recurring jobs can
 * be registered from an expression or from an internal reference, which ResolveJobType maps by
 * reflection to an IRecurringJob type carrying a matching RecurringJobAttribute, and
 * RunRecurringJobNow enqueues that same job once. Await and EnqueueDelayed read job state through
 * the storage's connection and monitoring API.
 */
namespace Attain.Api.Configuration.Hangfire;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Attain.Api.Configuration.Jobs;
using Attain.Contract.Configuration;
using Attain.Contract.Models.Admin;
using Attain.Core.Contract;
using Microsoft.Extensions.DependencyInjection;
using global::Hangfire;
using global::Hangfire.Common;
using global::Hangfire.Server;
using global::Hangfire.Storage;
using global::Hangfire.States;
using global::Hangfire.Storage.Monitoring;

[Export(typeof(IJobScheduler), DependencyScope.Singleton)]
[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private", Justification = "Required for Hangfire methods.")]
public class HangfireJobScheduler : IJobScheduler
{
    private readonly IBackgroundTaskQueue _taskQueue;
    private readonly IRecurringJobManager _recurringJobManager;

    public HangfireJobScheduler(IBackgroundTaskQueue taskQueue, IRecurringJobManager recurringJobManager)
    {
        this._taskQueue = taskQueue;
        this._recurringJobManager = recurringJobManager;
    }

    /// <inheritdoc />
    public void Await(string jobId, TimeSpan? timeout = null)
    {
        // Defaults to three minutes; when the time runs out the method simply returns, so the
        // caller cannot tell a timeout from completion.
        TimeSpan time = timeout ?? TimeSpan.FromMinutes(3);
        var stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();

        // Wait for background task to succeed, checking status every 500 milliseconds.
        while (stopwatch.Elapsed < time)
        {
            string state;
            using (IStorageConnection connection = JobStorage.Current.GetConnection())
            {
                state = connection.GetStateData(jobId)?.Name;
            }

            // An empty state name means the storage has no such job, which is treated like a
            // finished one.
            if (string.IsNullOrEmpty(state)
                || state == SucceededState.StateName
                || state == DeletedState.StateName
                || state == FailedState.StateName)
            {
                // Task is failed, succeeded, or does not exist, exit wait state immediately.
                stopwatch.Stop();
                return;
            }

            Thread.Sleep(500);
        }

        stopwatch.Stop();
    }

    /// <inheritdoc />
    public void EnqueueFast(Action job)
    {
        this._taskQueue.QueueBackgroundWorkItem((token) =>
        {
            // The cancellation token is ignored; an exception thrown by job is caught and logged
            // by QueuedHostedService.
            job();
            return ValueTask.CompletedTask;
        });
    }

    /// <inheritdoc />
    public void EnqueueImportant(Action job)
    {
        this.EnqueueFast(job);
    }

    /// <inheritdoc />
    public string EnqueueImportant<T>(Expression<Action<T>> job)
    {
        // Unlike the Action overload, this persists the job in Hangfire storage and returns its
        // id.
        return BackgroundJob.Enqueue(job);
    }

    /// <inheritdoc />
    public string EnqueueDelayed<T>(TimeSpan delay, Expression<Action<T>> job)
    {
        var methodCall = job.Body as MethodCallExpression;

        if (methodCall == null)
        {
            throw new ArgumentException($"Delayed job expression must be a MethodCallExpression, meanwhile {job.Body.GetType()} found.", nameof(job));
        }

        bool exists = false;
        // The queue comes from a QueueAttribute on the called method, falling back to Hangfire's
        // "default" queue.
        string qname = (methodCall.Method?.GetCustomAttributes(false).OfType<QueueAttribute>().FirstOrDefault()?.Queue) ?? "default";
        IMonitoringApi api = JobStorage.Current.GetMonitoringApi();
        QueueWithTopEnqueuedJobsDto queue = api.Queues()?.FirstOrDefault(q => q.Name == qname);
        
        if (queue != null)
        {
            // Pages through the queue 1000 jobs at a time, at least once; a length of 2500 reads
            // offsets 0, 1000 and 2000.
            for (int i = 0; i < Math.Ceiling(queue.Length / 1000d) || i < 1; i++)
            {
                // A match compares the method only, so a pending call with different arguments
                // still counts as a duplicate.
                exists |= api.EnqueuedJobs(queue.Name, 1000 * i, 1000).Any(dto => methodCall.Method == dto.Value.Job.Method);
            }
        }

        // Scheduled jobs are checked across every queue, not just qname.
        for (int i = 0; i < Math.Ceiling(api.ScheduledCount() / 1000d) || i < 1; i++)
        {
            exists |= api.ScheduledJobs(1000 * i, 1000).Any(dto => methodCall.Method == dto.Value.Job.Method);
        }

        if (exists)
        {
            // Null tells the caller that nothing was scheduled because the method is already
            // pending.
            return null;
        }

        return BackgroundJob.Schedule(job, delay);
    }

    /// <inheritdoc />
    public string ScheduleSingleJob<T>(DateTime scheduleAt, Expression<Action<T>> job)
    {
        return BackgroundJob.Schedule(job, scheduleAt);
    }

    /// <inheritdoc />
    public void RecurringJob(string jobId, Expression<Action> job, string cron, TimeZoneInfo timezone = null)
    {
        // Every RecurringJob overload defaults the time zone to UTC, and AddOrUpdate replaces an
        // existing job with the same id.
        global::Hangfire.RecurringJob.AddOrUpdate(jobId, job, cron, new RecurringJobOptions { TimeZone = timezone ?? TimeZoneInfo.Utc });
    }

    /// <inheritdoc />
    public void RecurringJob<T>(string jobId, Expression<Action<T>> job, string cron, TimeZoneInfo timezone = null)
    {
        global::Hangfire.RecurringJob.AddOrUpdate<T>(jobId, job, cron, new RecurringJobOptions { TimeZone = timezone ?? TimeZoneInfo.Utc });
    }

    /// <inheritdoc />
    public void RecurringJob(string jobId, string internalRef, string cron, TimeZoneInfo timezone = null)
    {
        Type jobType = ResolveJobType(internalRef);

        // An unknown internal reference is skipped silently, with no job registered or updated.
        if (jobType is null)
        {
            return;
        }

        this._recurringJobManager.AddOrUpdate(
            jobId,
            new Job(jobType, ExecuteMethod(jobType)),
            cron,
            new RecurringJobOptions { TimeZone = timezone ?? TimeZoneInfo.Utc });
    }

    /// <inheritdoc />
    public void RemoveRecurringJob(string jobId)
    {
        global::Hangfire.RecurringJob.RemoveIfExists(jobId);
    }

    /// <inheritdoc />
    public System.Collections.Generic.IList<RecurringJobStatusModel> GetRecurringJobs()
    {
        using var connection = JobStorage.Current.GetConnection();

        return connection.GetRecurringJobs()
            .Select(j => new RecurringJobStatusModel
            {
                Id = j.Id,
                Cron = j.Cron,
                TimeZoneId = j.TimeZoneId,
                NextExecution = j.NextExecution,
                LastExecution = j.LastExecution,
                LastJobId = j.LastJobId,
                LastJobState = j.LastJobState,
                Error = j.Error,
            })
            .ToList();
    }

    /// <inheritdoc />
    public string RunRecurringJobNow(string internalRef)
    {
        Type jobType = ResolveJobType(internalRef);
        if (jobType is null)
        {
            return null;
        }

        // Creates the job directly in the enqueued state as a one-off run outside the recurring
        // schedule and returns its id.
        var client = new BackgroundJobClient(JobStorage.Current);
        return client.Create(
            new Job(jobType, ExecuteMethod(jobType)),
            new EnqueuedState());
    }

    /// <summary>
    /// Resolves the recurring job type whose <see cref="RecurringJobAttribute"/> carries the
    /// given internal reference. Assemblies whose types cannot be loaded are skipped.
    /// </summary>
    private static Type ResolveJobType(string internalRef)
    {
        // Scans every loaded assembly on each call and returns the first match; if several types
        // carry the same JobId, the one returned depends on assembly and type order.
        return AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(assembly =>
            {
                try
                {
                    return assembly.GetTypes();
                }
                catch
                {
                    // GetTypes throws for an assembly whose types cannot all load; treating it as
                    // empty keeps one such assembly from stopping the scan.
                    return Array.Empty<Type>();
                }
            })
            .FirstOrDefault(t => !t.IsAbstract
                && typeof(IRecurringJob).IsAssignableFrom(t)
                && t.GetCustomAttribute<RecurringJobAttribute>()?.JobId == internalRef);
    }

    /// <summary>The method a recurring job implementation carries, or the interface's
    /// method when the type has none of its own.</summary>
    private static MethodInfo ExecuteMethod(Type jobType)
    {
        // Looks up a public method named ExecuteAsync on the concrete type first, so Hangfire
        // invokes the implementation on an instance of that type.
        return jobType.GetMethod("ExecuteAsync") ?? typeof(IRecurringJob).GetMethod("ExecuteAsync");
    }
}
