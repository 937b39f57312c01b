using Attain.Contract.Models;
using Attain.Module.Sources.Storage.Entities;

namespace Attain.Module.Sources.Converters.E2M;

public static class CORAchToArtifactChunkExtensions
{
    /// <summary>
    /// The link's own fields; the chunk text, snippet and page are filled in by the caller.
    /// </summary>
    public static AchArtifactLinkModel ToLinkModel(this CORAchToArtifactChunk entity)
    {
        return new AchArtifactLinkModel
        {
            LinkId = entity.Id,
            ArtifactChunkId = entity.ArtifactChunkId,
            Reason = entity.Reason,
            MatchScore = entity.MatchScore,
            LinkType = entity.LinkType,
            Confirmed = entity.Confirmed
        };
    }
}
