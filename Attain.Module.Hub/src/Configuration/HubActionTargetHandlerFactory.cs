/*
 * Collects every exported action target handler, each wrapped lazily with its target metadata, and
 * lets callers fetch one handler by target string; a handler is constructed only when its value is
 * first read.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Module.Hub.Configuration;

[Export(typeof(HubActionTargetHandlerFactory))]
public class HubActionTargetHandlerFactory
{
    private readonly Dictionary<string, Lazy<IHubActionTargetHandler, IHubActionTargetExport>> _lazyHubActionTargetHandlers;

    public IEnumerable<IHubActionTargetHandler> HubActionTargetHandlers =>
        _lazyHubActionTargetHandlers.Select(x => x.Value.Value);

    public HubActionTargetHandlerFactory(IEnumerable<LazyWithMeta<IHubActionTargetHandler, IHubActionTargetExport>> lazySecurityServices)
    {
        _lazyHubActionTargetHandlers = new Dictionary<string, Lazy<IHubActionTargetHandler, IHubActionTargetExport>>();
        foreach (var lazyHandler in lazySecurityServices)
        {
            var target = lazyHandler.Metadata.Target;
            // When two handlers share a target, the first one enumerated is kept and later ones
            // are dropped.
            if (!_lazyHubActionTargetHandlers.ContainsKey(target))
            {
                _lazyHubActionTargetHandlers.Add(target, lazyHandler);
            }
        }
    }

    /// <summary>
    /// Returns null for an unknown target; matching is exact and case-sensitive.
    /// </summary>
    public IHubActionTargetHandler Get(string target) =>
        _lazyHubActionTargetHandlers.FirstOrDefault(p => p.Value.Metadata.Target == target).Value?.Value;
}
