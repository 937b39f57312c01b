/*
 * Contract for background jobs: enqueue an action at once, delay or schedule an expression-based
 * job, and wait on a job id. It also registers, removes, lists or triggers recurring jobs by cron
 * string and optional time zone. Expression-typed overloads take the job as an Expression, and
 * several return a job id string.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Attain.Contract.Models.Admin;

namespace Attain.Core.Contract {
  public interface IJobScheduler {
    void Await(string jobId, TimeSpan? timeout = null);
    void EnqueueFast(Action job);
    void EnqueueImportant(Action job);
    string EnqueueImportant<T>(Expression<Action<T>> job);
    string EnqueueDelayed<T>(TimeSpan delay, Expression<Action<T>> job);
    string ScheduleSingleJob<T>(DateTime scheduleAt, Expression<Action<T>> job);
    void RecurringJob(string jobId, Expression<Action> job, string cron, TimeZoneInfo timezone = null);
    void RecurringJob<T>(string jobId, Expression<Action<T>> job, string cron, TimeZoneInfo timezone = null);
    void RemoveRecurringJob(string jobId);
    /// <summary>
    /// This overload identifies the recurring job by an internalRef string instead of an
    /// expression; RunRecurringJobNow takes the same kind of reference.
    /// </summary>
    void RecurringJob(string jobId, string internalRef, string cron, TimeZoneInfo timezone = null);
    IList<RecurringJobStatusModel> GetRecurringJobs();
    string RunRecurringJobNow(string internalRef);
  }
}
