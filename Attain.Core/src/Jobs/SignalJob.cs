/*
 * Recurring job that evaluates all eligible missing-coverage signals in a single service call and
 * reports how many sources were evaluated.
 */
using Attain.Contract.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Jobs
{
	[RecurringJob("job*evaluate-missing-coverage-signals")]
	public class SignalJob : RecurringJobBase
	{
		private readonly ISignalsService _signalService;

		public SignalJob(ISignalsService signalService
			, Attain.Contract.Logging.ILog log, IRecurringJobProgressHandler progressHandler) : base(log, progressHandler)
		{
			_signalService = signalService ?? throw new ArgumentNullException(nameof(signalService));
		}

		protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
		{
			progress.Update("info", "Starting Missing Coverage signal evaluation...");
			// CancellationToken.None means the evaluation cannot be cancelled from this job.
			int ccnt = await _signalService.EvaluateAllEligibleMissingCoverageSignalsAsync(CancellationToken.None);
			// The count goes into both the message and the update's data.
			progress.Update("info", $"Completed: {ccnt} sources evaluated.", ccnt);
		}
	}
}
