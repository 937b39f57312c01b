/*
 * Starts rule processing as a scoped service: one method checks an event, and three others handle
 * actions selected by job, rule or rule event id. All four pass their arguments unchanged to
 * Utility.Rules. The class is declared for export under IRuleService and ICoreService with
 * DependencyScope.Scoped.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Attain.Core.Services
{

	[ServiceFilter]
	[ServiceExport(typeof(IRuleService), typeof(ICoreService), DependencyScope.Scoped)]
	public class RuleService : CoreService, IRuleService
	{
		public RuleService(CoreDependencies coreDependencies) : base(coreDependencies) { }

		[LogBefore("check event id '#{eventId}' and execute proper job.")]
		public async Task CheckEventAsync(int? eventId, object data = null)
		{
			// eventId may be null and data defaults to null; both go through unchanged.
			await Utility.Rules.CheckEventAsync(eventId, data);
		}

		[LogBefore("handle actions related to job id '#{jobId}'.")]
		public async Task HandleActionsByJobAsync(int jobId)
		{
			// Job, rule and rule event ids each lead to their own Utility.Rules method.
			await Utility.Rules.HandleActionsByJobAsync(jobId);
		}

		[LogBefore("handle actions related to rule id '#{ruleId}'.")]
		public async Task HandleActionsByRuleAsync(int ruleId)
		{
			await Utility.Rules.HandleActionsByRuleAsync(ruleId);
		}

		[LogBefore("handle actions related to rule event id '#{ruleEventId}'.")]
		public async Task HandleActionsByRuleEventAsync(int ruleEventId)
		{
			await Utility.Rules.HandleActionsByRuleEventAsync(ruleEventId);
		}
	}
}
