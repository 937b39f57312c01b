/*
 * Returns the result of starting a job run: the job row id, its internal reference, and the id the
 * run was enqueued under.
 */
namespace Attain.Contract.Models.Admin
{
    public class JobRunResultModel
    {
        public int Id { get; set; }
        public string InternalRef { get; set; } = string.Empty;
        /// <summary>
        /// The actual Hangfire background-job id the run was enqueued as — the same value stored on
        /// <c>Job.DynamicJobs.LastJobId</c>. Resolves to a <c>Hangfire.BackgroundJob</c> navigator tab.
        /// </summary>
        public string BackgroundJobId { get; set; } = string.Empty;
    }
}
