/*
 * Contract to run one rule event action by id and to schedule rule actions and system jobs
 * asynchronously.
 */
using System.Threading.Tasks;

namespace Attain.Core.Contract {
  public interface IJobsService {
    void RunRuleEventAction(int eventToRuleId);
    Task ScheduleRuleActionsAsync();
    Task ScheduleSystemJobsAsync();
  }
}
