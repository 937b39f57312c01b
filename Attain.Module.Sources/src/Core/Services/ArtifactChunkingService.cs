/*
 * Exposes artifact-text chunking by passing every call unchanged to an injected
 * IArtifactChunkingUtilityService and returning that service's task without awaiting it. Beyond
 * that reference the class keeps no state, so all results and failures come from the utility.
 */
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Contract.Services;
using Attain.Module.Sources.Core.Utility;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.Sources.Core.Services;

/// <summary>
/// Service implementation for chunking artifact text content into searchable segments.
/// </summary>
[ServiceExport(typeof(IArtifactChunkingService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilterAttribute]
public class ArtifactChunkingService : SourcesCoreService, IArtifactChunkingService
{
    private readonly IArtifactChunkingUtilityService _utility;

    public ArtifactChunkingService(SourcesCoreDependencies coreDependencies, IArtifactChunkingUtilityService utility) : base(coreDependencies)
    {
        _utility = utility;
    }

    public Task<int> ChunkArtifactTextAsync(int artifactTextId, CancellationToken cancellationToken = default)
        => _utility.ChunkArtifactTextAsync(artifactTextId, cancellationToken);

    /// <summary>
    /// Unlike ChunkArtifactTextAsync, the caller supplies the text as well as the id; both reach
    /// the utility unchanged, and the int result is the utility's own.
    /// </summary>
    public Task<int> ChunkAndEmbedAsync(int artifactTextId, string preSuppliedText, CancellationToken cancellationToken = default)
        => _utility.ChunkAndEmbedAsync(artifactTextId, preSuppliedText, cancellationToken);

    /// <summary>
    /// Chunks the artifacts of a source.
    /// </summary>
    public Task<int> ChunkSourceArtifactsAsync(int sourceId, CancellationToken cancellationToken = default)
        => _utility.ChunkSourceArtifactsAsync(sourceId, cancellationToken);
}
