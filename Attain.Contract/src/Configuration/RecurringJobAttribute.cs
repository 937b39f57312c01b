/*
 * Marks a recurring job and names it: JobId is the Hangfire id, matched against the SYSJob rows
 * (InternalRef) when the jobs are scheduled. It is an export of IRecurringJob, so discovery
 * registers every marked job under that contract (a new instance per resolve).
 */
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Contract.Configuration;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class RecurringJobAttribute : ExportAttribute
{
    public string JobId { get; }

    public RecurringJobAttribute(string jobId)
        : base(typeof(IRecurringJob), DependencyScope.Transient)
    {
        JobId = jobId;
    }
}
