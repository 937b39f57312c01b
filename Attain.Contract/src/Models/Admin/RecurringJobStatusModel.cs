/*
 * Reports one recurring job's schedule and latest run: cron, time zone, next and last execution
 * times, last job id and state, and any error.
 */
namespace Attain.Contract.Models.Admin;

public class RecurringJobStatusModel
{
    public string Id { get; set; } = string.Empty;
    public string? Cron { get; set; }
    public string? TimeZoneId { get; set; }
    public DateTime? NextExecution { get; set; }
    public DateTime? LastExecution { get; set; }
    public string? LastJobId { get; set; }
    public string? LastJobState { get; set; }
    public string? Error { get; set; }
}
