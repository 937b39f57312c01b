/*
 * A recurring job that runs trigger approval processing through the achievements utility service.
 * It wraps that call in start and completion progress messages.
 */
using System;
using System.Threading.Tasks;
using Attain.Contract.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using ILog = Attain.Contract.Logging.ILog;

namespace Attain.Core.Jobs
{
    [RecurringJob("approve-triggers-processing")]
    public class ApproveTriggersJob : RecurringJobBase
    {
        private readonly IAchievementsUtilityService _achievementsUtility;

        public ApproveTriggersJob(
            IAchievementsUtilityService achievementsUtility,
            ILog log,
            IRecurringJobProgressHandler progressHandler)
            : base(log, progressHandler)
        {
            _achievementsUtility = achievementsUtility ?? throw new ArgumentNullException(nameof(achievementsUtility));
        }

        protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
        {
            progress.Update("info", "Starting approval triggers validation...");
            // If this call throws, the exception leaves OnExecuteAsync and the completion message
            // below is never written.
            await _achievementsUtility.ApproveTriggersProcessingAsync();
            progress.Update("info", "Completed: approval triggers validated.");
        }
    }
}
