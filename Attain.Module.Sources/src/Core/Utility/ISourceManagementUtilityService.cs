using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Utility service for source management, artifact handling, and
/// record linkage. Wraps the storage utility service with additional
/// validation and logging concerns.
/// </summary>
public interface ISourceManagementUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Gets domain model for source with system's default values to be passed to controller.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>A new SourceModel with default values.</returns>
    Task<SourceModel> GetSourceDefaultAsync(CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Creates a new source with the specified details.
    /// </summary>
    /// <param name="source">The source model containing the details for the new source.</param>
    /// <param name="cancellationToken">A cancellation token to cancel the operation if needed.</param>
    /// <returns>A SourceItemModel containing the details of the created source.</returns>
    Task<SourceItemModel> CreateSourceAsync(SourceModel source, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Gets a source by its unique identifier.
    /// </summary>
    /// <param name="sourceId">The unique identifier of the source to retrieve.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>A <see cref="SourceModel"/> representing the source, or <c>null</c> if not found.</returns>
    Task<SourceModel?> GetSourceByIdAsync(int sourceId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Updates an existing source with the given details.
    /// </summary>
    /// <param name="source">The <see cref="SourceModel"/> containing the updated details of the source.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>A <see cref="SourceModel"/> representing the updated source.</returns>
    Task<SourceModel> UpdateSourceAsync(SourceModel source, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Performs a soft delete (tombstone) on a source. Optionally also removes
    /// its artifact files from storage and artifact rows from the database.
    /// The caller-supplied checksum must match the source's stored checksum;
    /// otherwise a <see cref="DataConflictException"/> is thrown.
    /// </summary>
    /// <param name="sourceId">The unique identifier of the source to soft-delete.</param>
    /// <param name="deleteArtifacts">When true, artifact files and artifact rows are also removed.</param>
    /// <param name="checksum">Optimistic concurrency guard — must match the stored source checksum.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>True if the source was soft-deleted; false if it was not found or was already deleted.</returns>
    Task<bool> DeleteSourceAsync(int sourceId, bool deleteArtifacts, string checksum, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Lists sources with optional filtering. Omit filter parameters to return all active sources.
    /// </summary>
    Task<ICollection<SourceItemModel>> ListSourcesAsync(
        string? searchTerm = null,
        int? statusId = null,
        int? sourceTypeId = null,
        int? authorityLevelId = null,
        int skip = 0,
        int take = 50,
        CancellationToken cancellationToken = default);
        
    /// <summary>
    /// Creates a web artifact for a given source.
    /// </summary>
    /// <param name="sourceId">The unique identifier of the source to which the artifact belongs.</param>
    /// <param name="artifact">The <see cref="ArtifactModel"/> containing the details of the artifact to create.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>An <see cref="ArtifactModel"/> representing the created artifact.</returns>
    Task<ArtifactModel> CreateWebArtifactAsync(int sourceId, ArtifactModel artifact, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Uploads an artifact for a given source.
    /// </summary>
    /// <param name="sourceId">The unique identifier of the source to which the artifact belongs.</param>
    /// <param name="fileName">The name of the file being uploaded.</param>
    /// <param name="contentType">The content type of the file being uploaded.</param>
    /// <param name="fileStream">The file stream containing the artifact data to upload.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>An <see cref="ArtifactModel"/> representing the uploaded artifact.</returns>
    Task<ArtifactModel> UploadArtifactAsync(int sourceId, string fileName, string contentType, Stream fileStream, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Retrieves an artifact by its unique identifier.
    /// </summary>
    /// <param name="artifactId">The unique identifier of the artifact to retrieve.</param>
    /// <param name="remoteIp">The remote IP address of the client.</param>
    /// <param name="userAgent">The User-Agent string of the client.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>A <see cref="Stream"/> containing the artifact data, or null if not found.</returns>
    Task<Stream?> DownloadArtifactAsync(int artifactId, string? remoteIp, string? userAgent, CancellationToken cancellationToken = default);

    /// <summary>
    /// Links an existing artifact to a source.
    /// </summary>
    Task LinkArtifactToSourceAsync(int artifactId, int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlinks an artifact from any source.
    /// </summary>
    Task UnlinkArtifactFromSourceAsync(int artifactId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all artifacts for a source.
    /// </summary>
    Task<ICollection<ArtifactModel>> GetArtifactsBySourceAsync(int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets an artifact by its unique identifier.
    /// </summary>
    /// <param name="artifactId">The unique identifier of the artifact to retrieve.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>An <see cref="ArtifactModel"/> representing the artifact.</returns>
    Task<ArtifactModel?> GetArtifactByIdAsync(int artifactId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Gets all artifacts with a given content hash (for deduplication).
    /// </summary>
    /// <param name="contentHash">The content hash to search for.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>A collection of artifact models with the same content hash.</returns>
    Task<ICollection<ArtifactModel>> GetArtifactsByContentHashAsync(string contentHash, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Gets artifact statistics for a source (count and total size).
    /// </summary>
    /// <param name="sourceId">The unique identifier of the source.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>An <see cref="ArtifactStatisticsModel"/> with total artifact count and total size in bytes.</returns>
    Task<ArtifactStatisticsModel> GetArtifactStatisticsBySourceAsync(int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes an artifact by its unique identifier.
    /// </summary>
    /// <param name="artifactId">The unique identifier of the artifact to delete.</param>
    /// <param name="checkum">The checksum of the artifact, used to verify its integrity before deletion.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>An <see cref="ArtifactModel"/> representing the deleted artifact.</returns>
    Task<ArtifactModel> DeleteArtifactByIdAsync(int artifactId, string checkum, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Validates artifact data integrity by comparing computed hash with stored hash.
    /// </summary>
    /// <param name="artifactId">The unique identifier of the artifact to validate.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>True if integrity is valid, false otherwise.</returns>
    Task<bool> ValidateArtifactIntegrityAsync(int artifactId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Validates all artifacts for a source and returns IDs of corrupted artifacts.
    /// </summary>
    /// <param name="sourceId">The unique identifier of the source.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>A collection of artifact IDs that have invalid integrity.</returns>
    Task<ICollection<int>> ValidateSourceArtifactsAsync(int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Moves all artifacts from one source to another. Used when consolidating sources.
    /// </summary>
    /// <param name="sourceId">The unique identifier of the source to move artifacts from.</param>
    /// <param name="targetSourceId">The unique identifier of the target source to move artifacts to.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>Count of artifacts moved.</returns>
    Task<int> MoveAllArtifactsAsync(int sourceId, int targetSourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a comprehensive summary of a source with aggregated artifact statistics.
    /// </summary>
    Task<SourceSummaryModel> GetSourceSummaryAsync(int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates summaries for the extracted text of a source's artifacts.
    /// </summary>
    Task<SummarizationResultModel> GenerateSummariesAsync(int sourceId, IProgressHandler progressHandler, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates multiple summary types for a source.
    /// </summary>
    Task<List<TypedSummaryResultModel>> GenerateTypedSummariesAsync(int sourceId, string[]? types = null, IProgressHandler? progressHandler = null, CancellationToken cancellationToken = default);

    Task<SourceRecordLinkModel> CreateSourceAchievementLinkAsync(SourceRecordLinkModel model, CancellationToken cancellationToken = default);
    
    Task<SourceRecordLinkModel> GetSourceAchievementLinkByIdAsync(int linkId, CancellationToken cancellationToken = default);
    
    Task<ICollection<SourceRecordLinkModel>> GetLinksBySourceAsync(int sourceId, CancellationToken cancellationToken = default);
    
    Task<ICollection<SourceRecordLinkModel>> GetLinksByAchievementAsync(int achievementId, CancellationToken cancellationToken = default);
    
    Task<SourceRecordLinkModel> UpdateSourceAchievementLinkAsync(SourceRecordLinkModel model, CancellationToken cancellationToken = default);
    
    Task DeleteSourceAchievementLinkAsync(int linkId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Gets all available source types.
    /// </summary>
    Task<ICollection<SourceTypeModel>> GetSourceTypesAsync(CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Gets all available authority levels.
    /// </summary>
    Task<ICollection<SourceAuthorityModel>> GetAuthorityLevelsAsync(CancellationToken cancellationToken = default);
}
