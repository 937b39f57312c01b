using Attain.Contract.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using System;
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
            await _ruleService.HandleActionsByJobAsync();
            progress.Update("info", "Completed: rule actions processed.");
        }
    }
}
