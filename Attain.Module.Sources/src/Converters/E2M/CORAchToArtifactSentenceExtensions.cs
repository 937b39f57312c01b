using Attain.Contract.Models;
using Attain.Module.Sources.Storage.Entities;

namespace Attain.Module.Sources.Converters.E2M;

public static class CORAchToArtifactSentenceExtensions
{
    /// <summary>
    /// The link's own fields; the sentence text, numbers and page are filled in by the caller.
    /// </summary>
    public static AchSentenceLinkModel ToLinkModel(this CORAchToArtifactSentence entity)
    {
        return new AchSentenceLinkModel
        {
            LinkId = entity.Id,
            ArtifactSentenceId = entity.ArtifactSentenceId,
            Reason = entity.Reason,
            MatchScore = entity.MatchScore,
            LinkType = entity.LinkType,
            Confirmed = entity.Confirmed
        };
    }
}
