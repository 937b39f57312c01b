/*
 * Admin shapes for jobs. JobModel describes one job: schedule, timezone, state flags, last and
 * next run times, last state, last job id and error. JobScheduleUpdateModel carries only a new
 * schedule and timezone. JobRunResultModel returns a job's id and InternalRef together with a
 * background job id.
 */
using System;

namespace Attain.Contract.Models.Admin
{
    public class JobModel
    {
        public int Id { get; set; }
        /// <summary>
        /// InternalRef and Title start as empty strings rather than null, while the other string
        /// properties start as null.
        /// </summary>
        public string InternalRef { get; set; } = string.Empty;
        public string Schedule { get; set; } 
        public string Timezone { get; set; } 
        public bool Active { get; set; } 
        public Enums.JobType Type { get; set; } 
        public bool Configured { get; set; } 
        public bool Registered { get; set; } 
        public string Implementation { get; set; } 
        public string Title { get; set; } = string.Empty;
        public bool Scheduled { get; set; } 
        public DateTime? NextRun { get; set; } 
        public DateTime? LastRun { get; set; } 
        public string LastState { get; set; } 
        public string LastJobId { get; set; } 
        public string Error { get; set; } 
    }

    public class JobScheduleUpdateModel
    {
        public string Schedule { get; set; }
        public string Timezone { get; set; }
    }

    public class JobRunResultModel
    {
        public int Id { get; set; }
        /// <summary>
        /// Both string properties here default to empty rather than null.
        /// </summary>
        public string InternalRef { get; set; } = string.Empty;
        public string BackgroundJobId { get; set; } = string.Empty;
    }
}
