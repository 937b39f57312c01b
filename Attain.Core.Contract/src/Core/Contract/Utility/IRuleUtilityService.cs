/*
 * Declares rule processing: checking an event with optional data, and handling actions by job,
 * rule or rule event. Each of these has async and blocking forms, and only the blocking side takes
 * an array of rule ids.
 */
namespace Attain.Core.Contract.Utility;

using System.Threading.Tasks;

public interface IRuleUtilityService : IUtilityService, IServiceWithCache
{
    /// <summary>
    /// eventId is nullable and data defaults to null, so a call may pass neither.
    /// </summary>
    Task CheckEventAsync(int? eventId, object data = null);
    Task HandleActionsByJobAsync(int jobId);
    Task HandleActionsByRuleAsync(int ruleId);
    Task HandleActionsByRuleEventAsync(int ruleEventId);

    void CheckEvent(int? eventId, object data = null);
    void HandleActionsByJob(int jobId);
    void HandleActionsByRule(int ruleId);
    void HandleActionsByRules(int[] ruleIds);
    void HandleActionsByRuleEvent(int ruleEventId);
}
