/*
 * Declares rule processing: check an event by nullable id with optional data defaulting to null,
 * and handle actions by job, rule or rule event id.
 */
using Attain.Contract.Models;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface IRuleService : ICoreService, IServiceWithCache
    {
        Task CheckEventAsync(int? eventId, object data = null);

        Task HandleActionsByJobAsync(int jobId);

        Task HandleActionsByRuleAsync(int ruleId);

        Task HandleActionsByRuleEventAsync(int ruleEventId);
    }
}
