/*
 * Describes one background job row for administration: its schedule, timezone and type, plus
 * status flags and the outcome of its last run. Each status is its own flag, so any mix can be
 * reported, such as registered but not scheduled.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models.Admin
{
    public class JobModel
    {
        public int Id { get; set; }
        public string? Schedule { get; set; }
        /// <summary>
        /// InternalRef and Title default to empty strings, never null.
        /// </summary>
        public string InternalRef { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string? Timezone { get; set; }
        public bool Active { get; set; }
        public JobType Type { get; set; }

        /// <summary>Does DynamicJobs have a recurring entry for this row (schedule configured and Active)?</summary>
        public bool Configured { get; set; }

        /// <summary>Does <see cref="InternalRef"/> map to a compiled JobBase subtype loaded in this process?</summary>
        public bool Registered { get; set; }

        /// <summary>Fully-qualified name of the registered compiled job, when <see cref="Registered"/>.</summary>
        public string? Implementation { get; set; }

        /// <summary>Is there a live Hangfire recurring-job entry for this row?</summary>
        public bool Scheduled { get; set; }
        public DateTime? NextRun { get; set; }
        public DateTime? LastRun { get; set; }
        public string? LastState { get; set; }
        public string? LastJobId { get; set; }
        public string? Error { get; set; }
    }
}
