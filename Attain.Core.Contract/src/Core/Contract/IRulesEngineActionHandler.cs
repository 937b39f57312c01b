/*
 * Contract with one HandleAction call taking a job id, target lists, event type and JSON data,
 * action reference, rule id and trigger source.
 */
using System.Collections.Generic;
using Attain.Contract.Models;

namespace Attain.Core.Contract {
  public interface IRulesEngineActionHandler {
    void HandleAction(int? jobId, List<string> whos, List<int> inds, List<int> accs, string eventType, string eventJsonData, string actionRef, int ruleId, TriggeredByModel triggeredBy);
  }
}
