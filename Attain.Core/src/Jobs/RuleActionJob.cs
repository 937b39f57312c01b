/*
 * Recurring job that runs the rule actions tied to its own job record: it takes its job id from
 * its RecurringJob attribute, finds the SYSJob row whose InternalRef equals that id, and passes
 * the row's Id to the rule service, posting start and end messages through the progress handler.
 */
using Attain.Contract.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Attain.Core.Jobs
{
    [RecurringJob("rule-actions")]
    public class RuleActionJob : RecurringJobBase
    {
        private readonly IRuleService _ruleService;

        public RuleActionJob(IRuleService ruleService
            , Attain.Contract.Logging.ILog log, IRecurringJobProgressHandler progressHandler)
            : base(log, progressHandler)
        {
            _ruleService = ruleService ?? throw new ArgumentNullException(nameof(ruleService));
        }

        protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
        {
            progress.Update("info", "Starting rule actions processing...");
            // the actions of the rules of this job's own SYSJob row (the one named by its job id)
            var internalRef = GetType().GetCustomAttribute<RecurringJobAttribute>().JobId;
            // The database context comes from the handler's service provider rather than being
            // injected into the job.
            var job = progress.ServiceProvider.GetRequiredService<AttainDbContext>().Set<SYSJob>().FirstOrDefault(x => x.InternalRef == internalRef);
            // With no matching SYSJob row, 0 is passed as the job id.
            await _ruleService.HandleActionsByJobAsync(job?.Id ?? 0);
            progress.Update("info", "Completed: rule actions processed.");
        }
    }
}
