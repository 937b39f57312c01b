/*
 * Recurring job that rebuilds security inheritance in two awaited steps,
 * achievement-to-achievement first and individual-to-individual second, posting a progress message
 * before, between and after them.
 */
using Attain.Contract.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Core.Contract.Utility;
using System;
using System.Threading.Tasks;

namespace Attain.Core.Jobs
{
	[RecurringJob("security-inheritance-validation")]
	public class SecurityValidationJob : RecurringJobBase
	{
		private readonly ISecurityUtilityService _securityUtility;

		public SecurityValidationJob(ISecurityUtilityService securityUtility
			, Attain.Contract.Logging.ILog log, IRecurringJobProgressHandler progressHandler) : base(log, progressHandler)
		{
			_securityUtility = securityUtility ?? throw new ArgumentNullException(nameof(securityUtility));
		}

		protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
		{
			progress.Update("info", "Starting security inheritance validation...");
			await _securityUtility.RebuildAchToAchInheritanceAsync();
			progress.Update("info", "Achievement inheritance validated. Starting individual inheritance...");
			// Runs only after the achievement rebuild has finished; if that rebuild throws, this
			// step and the completion message never run.
			await _securityUtility.RebuildIndToIndInheritanceAsync();
			progress.Update("info", "Completed: security inheritance validation.");
		}
	}
}
