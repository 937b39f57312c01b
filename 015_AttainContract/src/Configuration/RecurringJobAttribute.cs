/*
 * Marks a recurring job and names it by the job id of its SYSJob row (InternalRef). As an export
 * with the contract IRecurringJob, discovery registers the marked class, so the start finds it among
 * the IRecurringJob registrations and schedules it under that id.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Contract.Configuration;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class RecurringJobAttribute : ExportAttribute
{
    public string JobId { get; }

    public RecurringJobAttribute(string jobId) : base(typeof(IRecurringJob))
    {
        JobId = jobId;
    }
}
