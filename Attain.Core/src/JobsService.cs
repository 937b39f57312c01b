/*
 * Puts background work on IJobScheduler. RunRuleEventAction queues a single rule event's actions
 * as an important job. The two Schedule methods read SYSJob rows of one type, register a recurring
 * job for each active row with a non-blank schedule, then remove the recurring job of each
 * inactive row. Rule jobs are named from the job id, while system jobs use InternalRef as both job
 * name and target.
 */
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core
{
    [Export(typeof(IJobsService))]
    public class JobsService
       : AttainModuleService, IJobsService
    {

        private readonly IJobScheduler _jobs;

        public JobsService(CoreDependencies coreDependencies, IJobScheduler jobs) : base(coreDependencies)
        {
            _jobs = jobs;
        }

        ///<summary>
        ///Use _jobs factory to run 'HandleActionsByRuleEvent' method in IRuleUtilityService
        ///Queue the job as high priority
        ///</summary>
        public void RunRuleEventAction(int eventToRuleId)
        {
            Log.Info($"Requested to run rule actions for rule event (SYSEventToRule) {eventToRuleId}.");

            var sw = new Stopwatch();
            // The stopwatch times only the enqueue call. The rule actions themselves run later,
            // inside the scheduler.
            sw.Start();

            _jobs.EnqueueImportant<IRuleUtilityService>((c) => c.HandleActionsByRuleEvent(eventToRuleId));

            sw.Stop();
            Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
        }

        [LogBefore("(re)schedule rule actions")]
        public async Task ScheduleRuleActionsAsync()
        {
            // Null and empty schedules are excluded here. An active job with a blank schedule is
            // also not in the removal query below, so any recurring job already registered for it
            // stays in place.
            var jobs = await Db.Set<SYSJob>().Where(x => x.Type == JobType.Rule && x.Active && x.Schedule != null && x.Schedule != "").ToListAsync();
            foreach (var j in jobs)
            {
                var jobName = GetSysJobName(j.Id);

                //Grab the ids for the rules of this job (where immediate is false)
                var rulesIds = Db.Set<SYSRule>()
                    .Where(x => x.JobId == j.Id && x.Active && !x.Immediate)
                    .Select(x => x.Id).ToArray();

                // The rule id array is captured at scheduling time. Rules added, deactivated or
                // switched to immediate afterwards take effect only when this method runs again.
                // No time zone is passed for rule jobs.
                _jobs.RecurringJob<IRuleUtilityService>(jobName, x => x.HandleActionsByRules(rulesIds), j.Schedule, null);
            }

            //remove the jobs that are not active
            var ruleJobsInActive = Db.Set<SYSJob>().Where(x => x.Type == JobType.Rule && !x.Active).ToList();
            foreach (var s in ruleJobsInActive)
            {
                _jobs.RemoveRecurringJob(GetSysJobName(s.Id));
            }
        }

        [LogBefore("(re)schedule system jobs")]
        public async Task ScheduleSystemJobsAsync()
        {
            //Handle Scheduled (CRON jobs)
            var jobs = await Db.Set<SYSJob>().Where(x => x.Type == JobType.System && x.Active && x.Schedule != null && x.Schedule != "").ToListAsync();
            foreach (var j in jobs)
            {
                // Only Item2, the time zone, is used here; the raw j.Schedule string is passed on
                // rather than the parsed Item1.
                var sched = GetScheduleWithTimeZone(j);
                // Falls back to UTC when Timezone is null or could not be resolved.
                _jobs.RecurringJob(j.InternalRef, j.InternalRef, j.Schedule, sched.Item2 ?? TimeZoneInfo.Utc);
            }

            //remove the jobs that are not active
            var sysJobsInActive = Db.Set<SYSJob>().Where(x => x.Type == JobType.System && !x.Active).ToList();
            foreach (var s in sysJobsInActive)
            {
                _jobs.RemoveRecurringJob(s.InternalRef);
            }
        }

        #region Helpers

        /// <summary>
        /// For job Id 42 this gives "job*SYSJob-ID-42". Scheduling and removal both use this name,
        /// so the two stay matched.
        /// </summary>
        private string GetSysJobName(int jobId) => $"job*SYSJob-ID-{jobId}";

        public static Tuple<string, TimeZoneInfo?> GetScheduleWithTimeZone(SYSJob sj)
        {
            string schedule;
            TimeZoneInfo? scheduleTZ = null;

            // TryParse returns null for an expression it cannot parse, so Item1 is then null.
            schedule = NCrontab.CrontabSchedule.TryParse(sj.Schedule)?.ToString();
            if (sj.Timezone != null)
            {
                try
                {
                    // An unknown id throws here. The exception is caught and written to the
                    // console, and the time zone is left null.
                    scheduleTZ = TimeZoneInfo.FindSystemTimeZoneById(sj.Timezone);

                }
                catch
                {
                    Console.WriteLine($"Error getting timezone info for value '{sj.Timezone}' for job {sj.InternalRef}. Job will be scheduled with default timezone.");
                }
            }
            return new Tuple<string, TimeZoneInfo?>(schedule, scheduleTZ);
        }

        #endregion
    }
}
