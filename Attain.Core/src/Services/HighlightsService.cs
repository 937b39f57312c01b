/*
 * Wraps the highlight operations of Utility.Highlights in a request-scoped service registered
 * under both IHighlightsService and ICoreService. Each method awaits one Utility.Highlights call
 * and returns its result unchanged. The list methods return string arrays, while DoneAsync and
 * RemindMeLaterAsync return a single string.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Attain.Core.Services;

[ServiceExport(typeof(IHighlightsService), typeof(ICoreService), DependencyScope.RequestScoped), ServiceFilter]
public class HighlightsService(CoreDependencies coreDependencies) : CoreService(coreDependencies), IHighlightsService
{
    [LogBefore("list of highlights for current version.")]
    public async Task<string[]> GetListAsync()
    {
        return await Utility.Highlights.GetListAsync();
    }

    [LogBefore("list of unseen highlights for current version.")]
    public async Task<string[]> GetListUnseenAsync()
    {
        return await Utility.Highlights.GetListUnseenAsync();
    }

    /// <summary>
    /// This method adds no check for an empty or null version; the string goes straight to
    /// Utility.Highlights.
    /// </summary>
    [LogBefore("list of highlights for version '{version}'.")]
    public async Task<string[]> GetListForAsync(string version)
    {
        return await Utility.Highlights.GetListForAsync(version);
    }

    [LogBefore("list of release versions with active highlights.")]
    public async Task<string[]> GetVersionsAsync()
    {
        return await Utility.Highlights.GetVersionsAsync();
    }

    /// <summary>
    /// DoneAsync and RemindMeLaterAsync take no arguments, so whatever they act on is reached
    /// through Utility rather than given by the caller.
    /// </summary>
    [LogBefore("marking highlights as read, so they are not displayed again.")]
    public async Task<string> DoneAsync()
    {
        return await Utility.Highlights.DoneAsync();
    }

    [LogBefore("schedule highlights to be displayed again after a period of time.")]
    public async Task<string> RemindMeLaterAsync()
    {
        return await Utility.Highlights.RemindMeLaterAsync();
    }
}
