/*
 * Recurring job that walks the individuals returned by GetAllActiveIndividualsAsync one by one and
 * asks the notifications utility to update each one's overdue achievement indicator notification.
 * It reports a start message and a final count through the progress handler. The constructor
 * rejects null services with ArgumentNullException.
 */
using Attain.Contract.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Core.Contract.Utility;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Attain.Core.Jobs
{
	[RecurringJob("job*ach-indicator-overdue")]
	public class OverdueIndicatorJob : RecurringJobBase
	{
		private readonly IIndividualsService _individualsService;
		private readonly INotificationsUtilityService _notificationsUtility;

		public OverdueIndicatorJob(IIndividualsService individualsService
			, INotificationsUtilityService notificationsUtility
			, Attain.Contract.Logging.ILog log, IRecurringJobProgressHandler progressHandler) : base(log, progressHandler)
		{
			_individualsService = individualsService ?? throw new ArgumentNullException(nameof(individualsService));
			_notificationsUtility = notificationsUtility ?? throw new ArgumentNullException(nameof(notificationsUtility));
		}

		protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
		{
			progress.Update("info", "Starting overdue indicators evaluation...");
			var inds = await _individualsService.GetAllActiveIndividualsAsync();
			// The counter is incremented once per loop pass, so it equals the number of
			// individuals handed to the notifications utility.
			int ctr = 0;
			foreach (var ind in inds)
			{
				_notificationsUtility.UpdateAchIndicatorsOverdueNotificationByIndividual(ind.Id, false);
				ctr++;
			}
			// The count goes in both the message text and the third argument.
			progress.Update("info", $"Completed: {ctr} individuals evaluated for overdue indicators.", ctr);
		}
	}
}
