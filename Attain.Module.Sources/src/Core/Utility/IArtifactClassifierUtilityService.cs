using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Services;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Service for classifying artifacts by content type.
/// </summary>
public interface IArtifactClassifierUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Classify an artifact by its content type (MIME type).
    /// </summary>
    ArtifactExtractionType ClassifyArtifact(string contentType, string? artifactType, byte[]? contentSample = null);
    
    /// <summary>
    /// Gets a list of supported content types for extraction.
    /// </summary>
    ICollection<string> GetSupportedContentTypes();
}
