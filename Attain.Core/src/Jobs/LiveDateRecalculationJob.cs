/*
 * A recurring job that asks the achievements utility to recalculate approvals for individuals
 * whose live date has been reached. It reports how many individuals were affected.
 */
using System;
using System.Threading.Tasks;
using Attain.Contract.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using ILog = Attain.Contract.Logging.ILog;

namespace Attain.Core.Jobs
{
    [RecurringJob("live-date-recalculation")]
    public class LiveDateRecalculationJob : RecurringJobBase
    {
        private readonly IAchievementsUtilityService _achievementsUtility;

        public LiveDateRecalculationJob(
            IAchievementsUtilityService achievementsUtility,
            ILog log,
            IRecurringJobProgressHandler progressHandler)
            : base(log, progressHandler)
        {
            _achievementsUtility = achievementsUtility ?? throw new ArgumentNullException(nameof(achievementsUtility));
        }

        protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
        {
            progress.Update("info", "Starting live date recalculation...");
            // The count returned by the utility is used both in the message text and as a separate
            // argument to Update.
            var affectedCount = await _achievementsUtility.RecalculateApprovalsForReachedLiveDatesAsync();
            progress.Update("info", $"Completed: {affectedCount} individuals recalculated for live date.", affectedCount);
        }
    }
}
