/*
 * A recurring job that regenerates suggestions for meaningful achievements by handing all of the
 * work to the achievements utility service. It reports a progress message before the work starts
 * and another after it finishes.
 */
using System;
using System.Threading.Tasks;
using Attain.Contract.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using ILog = Attain.Contract.Logging.ILog;

namespace Attain.Core.Jobs
{
    [RecurringJob("job*ach-suggestions")]
    public class AchievementSuggestionJob : RecurringJobBase
    {
        private readonly IAchievementsUtilityService _achievementsUtility;

        public AchievementSuggestionJob(
            IAchievementsUtilityService achievementsUtility,
            ILog log,
            IRecurringJobProgressHandler progressHandler)
            : base(log, progressHandler)
        {
            // The dependency is checked when the job is built, so a missing service fails at
            // construction rather than on the first run.
            _achievementsUtility = achievementsUtility ?? throw new ArgumentNullException(nameof(achievementsUtility));
        }

        protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
        {
            progress.Update("info", "Starting achievement suggestions generation...");
            // The utility call is synchronous, so Task.Run moves it onto the thread pool for the
            // await. The true argument is passed through unchanged.
            await Task.Run(() => _achievementsUtility.UpdateSuggestionsForMeaningfulAchievements(true));
            progress.Update("info", "Completed: achievement suggestions generated.");
        }
    }
}
