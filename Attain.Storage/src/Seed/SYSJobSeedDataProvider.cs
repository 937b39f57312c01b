/*
 * Supplies the seed rows for SYSJob, one Rule-type job and the rest System-type, keyed by
 * InternalRef and written with explicit Id values. Each entry carries a five-field cron Schedule,
 * an Active flag and a JobType. One Update entry at the end of the chain sets a job's Active flag,
 * naming the job by its InternalRef.
 */
using Attain.Contract.Enums;
using Attain.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed
{
    /// <summary>
    /// Exported as an ISeedDataProvider. Unlike the REFTemplate and SYSRule providers, it carries
    /// no AttainDbSeederPriority attribute.
    /// </summary>
    [Export(typeof(ISeedDataProvider))]
    public class SYSJobSeedDataProvider : SeedDataProviderBase<SYSJob>
    {
        /// <summary>
        /// InternalRef is the key selector, so the Update call at the end names its job by that
        /// string, not by Id.
        /// </summary>
        public SYSJobSeedDataProvider()
            : base(x => x.InternalRef) { }

        /// <summary>
        /// True because every entry sets its own Id. The ids used are 1 to 5 and 9 to 14, so no
        /// entry here takes 6, 7 or 8.
        /// </summary>
        protected override bool RequiresIdentityInsert => true;

        /// <summary>
        /// Entries run in Id order. The Rule-type job "job*ach-update-immediate" has an empty
        /// Schedule, and the two jobs with Schedule "1 1 1 1 1" are seeded inactive. Of the daily
        /// jobs, four run at 00:00 and one each at 01:00, 02:00 and 03:00, while "rule-actions"
        /// runs at minute 0 of every hour.
        /// </summary>
        public override IList<SeedItem<SYSJob>> GetEntities() =>
        new List<SeedItem<SYSJob>>()
            .New(new SYSJob
            {
                Id = 1,
                InternalRef = "job*ach-update-immediate",
                Title = "Ach Update Immediate Job",
                Schedule = "", // empty cron as no job
                Active = true,
                Type = JobType.Rule
            })
            .New(new SYSJob
            {
                Id = 2,
                InternalRef = "job*auto-user-admin",
                Title = "Automatic User Administration",
                Schedule = "1 1 1 1 1",
                Active = false,
                Type = JobType.System
            })
            .New(new SYSJob
            {
                Id = 3,
                InternalRef = "job*ach-summary-report",
                Title = "Achievement Summary Report",
                Schedule = "1 1 1 1 1",
                Active = false,
                Type = JobType.System
            })
            .New(new SYSJob
            {
                Id = 4,
                InternalRef = "job*ach-overdue",
                Title = "Count Achievements Overdue",
                Schedule = "0 0 * * *", // At 00:00 every day
                Active = true,
                Type = JobType.System
            })
            .New(new SYSJob
            {
                Id = 5,
                InternalRef = "job*ach-indicator-overdue",
                Title = "Count Achievement Indicators Overdue",
                Schedule = "0 0 * * *", // At 00:00 every day
                Active = true,
                Type = JobType.System
            })
            .New(new SYSJob
            {
                Id = 9,
                InternalRef = "job*ach-suggestions",
                Title = "Generate Achievement Suggestions",
                Schedule = "0 0 * * *", // At 00:00 every day
                Active = false,
                Type = JobType.System
            })
            .New(new SYSJob
            {
                Id = 10,
                InternalRef = "job*evaluate-missing-coverage-signals",
                Title = "Evaluate Missing Coverage Signals",
                Schedule = "0 1 * * *", // At 01:00 every day
                Active = true,
                Type = JobType.System
            })
            .New(new SYSJob
            {
                Id = 11,
                InternalRef = "live-date-recalculation",
                Title = "Recalculate Approvals for Reached Live Dates",
                Schedule = "0 0 * * *", // At 00:00 every day
                Active = false,
                Type = JobType.System
            })
            .New(new SYSJob
            {
                Id = 12,
                InternalRef = "rule-actions",
                Title = "Execute Rule Actions",
                Schedule = "0 * * * *", // At minute 0 of every hour
                Active = false,
                Type = JobType.System
            })
            .New(new SYSJob
            {
                Id = 13,
                InternalRef = "security-inheritance-validation",
                Title = "Validate Security Inheritance",
                Schedule = "0 2 * * *", // At 02:00 every day
                Active = false,
                Type = JobType.System
            })
            .New(new SYSJob
            {
                Id = 14,
                InternalRef = "approve-triggers-processing",
                Title = "Process Approve Triggers",
                Schedule = "0 3 * * *", // At 03:00 every day
                Active = false,
                Type = JobType.System
            })
            .Update("job*ach-suggestions", s =>
            {
                // This comes after all New entries and is keyed "job*ach-suggestions". It sets
                // Active to false, the same value that job's New entry already carries.
                s.Active = false;
            })
            ;
    }
}
