using System.Collections.Generic;
using Microsoft.AspNetCore.Http.Features;

namespace Attain.Api.Configuration.Features;

/// <summary>
/// Server variables whose names can be listed.
/// </summary>
public interface IKeyedServerVariablesFeature : IServerVariablesFeature
{
    IEnumerable<string> Keys { get; }
}
