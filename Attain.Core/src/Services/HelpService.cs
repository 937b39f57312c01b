/*
 * Exposes help lookups as a request-scoped service. Each method awaits the matching call on
 * Utility.Help and returns its result unchanged, adding no logic beyond the LogBefore message
 * attached to it.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Attain.Core.Services;

[ServiceExport(typeof(IHelpService), typeof(ICoreService), DependencyScope.RequestScoped), ServiceFilter]
public class HelpService(CoreDependencies coreDependencies) : CoreService(coreDependencies), IHelpService
{
    [LogBefore("get the help for key: '{key}'")]
    public async Task<HelpModel> GetAsync(string key)
    {
        return await Utility.Help.GetAsync(key);
    }

    /// <summary>
    /// The mobile flag defaults to false and is forwarded as is, so callers that omit it get the
    /// same call as passing false.
    /// </summary>
    [LogBefore("get the help content for id: #{id}")]
    public async Task<HelpContentModel> GetContentAsync(int id, bool mobile = false)
    {
        return await Utility.Help.GetContentAsync(id, mobile);
    }

    [LogBefore("get the help resource for id: #{id}")]
    public async Task<HelpResourceModel> GetResourceAsync(int id)
    {
        return await Utility.Help.GetResourceAsync(id);
    }
}
