/*
 * Reports one recurring registration by id, with its cron expression and time zone, next and last
 * execution times, the last job id and state, and any error. The id defaults to empty and every
 * other field is nullable.
 */
namespace Attain.Contract.Models.Admin
{
    /// <summary>
    /// Hangfire's recurring-job registration plus its last "dynamic" run state — everything the
    /// recurring-jobs admin read model needs without knowing about Hangfire.
    /// </summary>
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
}
