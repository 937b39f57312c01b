/*
 * Exposes the achievement-to-artifact-chunk link operations as an exported singleton. Both calls
 * pass their arguments unchanged to the injected IAchArtifactLinkUtilityService and return its
 * task, so validation, analysis and persistence all happen there.
 */
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Contract.Services;
using Attain.Module.Sources.Core.Utility;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.Sources.Core.Services;

/// <summary>
/// Artifact-link service over the achievement ↔ artifact chunk links; requests are delegated to
/// IAchArtifactLinkUtilityService.
/// </summary>
[ServiceExport(typeof(IAchArtifactLinkService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilterAttribute]
public class AchArtifactLinkService : SourcesCoreService, IAchArtifactLinkService
{
    private readonly IAchArtifactLinkUtilityService _utility;

    public AchArtifactLinkService(SourcesCoreDependencies coreDependencies, IAchArtifactLinkUtilityService utility) : base(coreDependencies)
    {
        _utility = utility;
    }

    public Task<AchArtifactsResultModel> GetAchArtifactsAsync(int achId, CancellationToken cancellationToken = default)
        => _utility.GetAchArtifactsAsync(achId, cancellationToken);

    /// <summary>
    /// A null or empty sourceIds array makes the utility analyze the sources already linked to the
    /// achievement. Listed sources that are not yet linked get linked first, and only accepted
    /// sources are analyzed.
    /// </summary>
    public Task<AchArtifactsResultModel> AnalyzeAchAsync(int achId, int[] sourceIds, IProgressHandler? progressHandler = null, CancellationToken cancellationToken = default)
        => _utility.AnalyzeAchAsync(achId, sourceIds, progressHandler, cancellationToken);
}
