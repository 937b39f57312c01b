/*
 * A recurring job that refreshes overdue end-date notifications for every active individual. It
 * loads the active individuals once, then calls the notifications utility for each one in turn
 * with false as the second argument. Finally it reports how many individuals it processed.
 */
using System;
using System.Threading.Tasks;
using Attain.Contract.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Core.Contract.Utility;
using ILog = Attain.Contract.Logging.ILog;

namespace Attain.Core.Jobs
{
    [RecurringJob("job*ach-overdue")]
    public class OverdueAchievementJob : RecurringJobBase
    {
        private readonly IIndividualsService _individualsService;
        private readonly INotificationsUtilityService _notificationsUtility;

        public OverdueAchievementJob(
            IIndividualsService individualsService,
            INotificationsUtilityService notificationsUtility,
            ILog log,
            IRecurringJobProgressHandler progressHandler)
            : base(log, progressHandler)
        {
            _individualsService = individualsService ?? throw new ArgumentNullException(nameof(individualsService));
            _notificationsUtility = notificationsUtility ?? throw new ArgumentNullException(nameof(notificationsUtility));
        }

        protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
        {
            progress.Update("info", "Starting overdue achievements evaluation...");
            var individuals = await _individualsService.GetAllActiveIndividualsAsync();
            // Counts the calls made. An empty list of individuals completes normally with 0.
            var evaluated = 0;

            foreach (var individual in individuals)
            {
                // The call is synchronous and runs one individual at a time. If it throws, the
                // loop stops, the remaining individuals are skipped and no completion message is
                // sent.
                _notificationsUtility.UpdateAchEndDatesOverdueNotificationByIndividual(individual.Id, false);
                evaluated++;
            }

            progress.Update("info", $"Completed: {evaluated} individuals evaluated for overdue achievements.", evaluated);
        }
    }
}
