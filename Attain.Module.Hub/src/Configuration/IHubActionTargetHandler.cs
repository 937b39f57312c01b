/*
 * Contract for handlers that apply a numbered action to a record, reporting success and text
 * output.
 */
using System.Collections.Generic;

namespace Attain.Module.Hub.Configuration;

public interface IHubActionTargetHandler
{
    bool HandleAction(int action, int? id, Dictionary<string, object>? targetValues, string? field, string? value, out string output);
}
