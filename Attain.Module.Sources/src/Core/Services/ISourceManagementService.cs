/*
 * Declares the source-management contract as async operations grouped around sources, artifacts,
 * summaries, source-to-achievement links and reference lists, mostly keyed by int ids, each taking
 * an optional cancellation token. It extends ISourcesCoreUtilityService and IServiceWithCache. Its
 * member signatures match ISourceManagementUtilityService, except that the link lookup by id here
 * returns a nullable model.
 */
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Services;

/// <summary>
/// Business-logic service for source management, artifact handling,
/// and record linkage. Wraps the storage utility service with additional
/// validation and logging concerns.
/// </summary>
public interface ISourceManagementService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Takes no id, only a cancellation token, and returns a non-null SourceModel.
    /// </summary>
    Task<SourceModel> GetSourceDefaultAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a SourceItemModel, the same item type ListSourcesAsync yields, not the SourceModel
    /// passed in.
    /// </summary>
    Task<SourceItemModel> CreateSourceAsync(SourceModel source, CancellationToken cancellationToken = default);
    /// <summary>
    /// The result is nullable, so callers must handle a missing source; UpdateSourceAsync returns a
    /// non-null model.
    /// </summary>
    Task<SourceModel?> GetSourceByIdAsync(int sourceId, CancellationToken cancellationToken = default);
    Task<SourceModel> UpdateSourceAsync(SourceModel source, CancellationToken cancellationToken = default);
    /// <summary>
    /// Besides the id, the caller passes a checksum string and an artifacts flag; the bool result
    /// is the only outcome returned.
    /// </summary>
    Task<bool> DeleteSourceAsync(int sourceId, bool deleteArtifacts, string checksum, CancellationToken cancellationToken = default);
    /// <summary>
    /// Every filter defaults to null and paging defaults to skip 0 and take 50, so a call with no
    /// arguments passes those values.
    /// </summary>
    Task<ICollection<SourceItemModel>> ListSourcesAsync(
        string? searchTerm = null,
        int? statusId = null,
        int? sourceTypeId = null,
        int? authorityLevelId = null,
        int skip = 0,
        int take = 50,
        CancellationToken cancellationToken = default);

    Task<ArtifactModel> CreateWebArtifactAsync(int sourceId, ArtifactModel artifact, CancellationToken cancellationToken = default);
    /// <summary>
    /// CreateWebArtifactAsync takes a prebuilt ArtifactModel, while upload takes raw content as a
    /// Stream together with a file name and content type.
    /// </summary>
    Task<ArtifactModel> UploadArtifactAsync(int sourceId, string fileName, string contentType, Stream fileStream, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a nullable Stream; remoteIp and userAgent are nullable client details passed along
    /// with the id.
    /// </summary>
    Task<Stream?> DownloadArtifactAsync(int artifactId, string? remoteIp, string? userAgent, CancellationToken cancellationToken = default);
    Task LinkArtifactToSourceAsync(int artifactId, int sourceId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes only the artifact id and no source id, unlike LinkArtifactToSourceAsync.
    /// </summary>
    Task UnlinkArtifactFromSourceAsync(int artifactId, CancellationToken cancellationToken = default);
    Task<ICollection<ArtifactModel>> GetArtifactsBySourceAsync(int sourceId, CancellationToken cancellationToken = default);
    Task<ArtifactModel?> GetArtifactByIdAsync(int artifactId, CancellationToken cancellationToken = default);
    Task<ICollection<ArtifactModel>> GetArtifactsByContentHashAsync(string contentHash, CancellationToken cancellationToken = default);
    Task<ArtifactStatisticsModel> GetArtifactStatisticsBySourceAsync(int sourceId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Callers using named arguments must write checkum, which is how the parameter is spelled.
    /// </summary>
    Task<ArtifactModel> DeleteArtifactByIdAsync(int artifactId, string checkum, CancellationToken cancellationToken = default);
    Task<bool> ValidateArtifactIntegrityAsync(int artifactId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a collection of int ids rather than the single bool of the per-artifact check above.
    /// </summary>
    Task<ICollection<int>> ValidateSourceArtifactsAsync(int sourceId, CancellationToken cancellationToken = default);
    Task<int> MoveAllArtifactsAsync(int sourceId, int targetSourceId, CancellationToken cancellationToken = default);

    Task<SourceSummaryModel> GetSourceSummaryAsync(int sourceId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The progressHandler is required here, while GenerateTypedSummariesAsync takes it as
    /// optional.
    /// </summary>
    Task<SummarizationResultModel> GenerateSummariesAsync(int sourceId, IProgressHandler progressHandler, CancellationToken cancellationToken = default);
    /// <summary>
    /// types defaults to null, and the result is a List rather than an ICollection.
    /// </summary>
    Task<List<TypedSummaryResultModel>> GenerateTypedSummariesAsync(int sourceId, string[]? types = null, IProgressHandler? progressHandler = null, CancellationToken cancellationToken = default);

    Task<SourceRecordLinkModel> CreateSourceAchievementLinkAsync(SourceRecordLinkModel model, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a nullable model while the matching utility method returns non-null, so callers must
    /// handle null.
    /// </summary>
    Task<SourceRecordLinkModel?> GetSourceAchievementLinkByIdAsync(int linkId, CancellationToken cancellationToken = default);
    Task<ICollection<SourceRecordLinkModel>> GetLinksBySourceAsync(int sourceId, CancellationToken cancellationToken = default);
    Task<ICollection<SourceRecordLinkModel>> GetLinksByAchievementAsync(int achievementId, CancellationToken cancellationToken = default);
    Task<SourceRecordLinkModel> UpdateSourceAchievementLinkAsync(SourceRecordLinkModel model, CancellationToken cancellationToken = default);
    Task DeleteSourceAchievementLinkAsync(int linkId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both reference-list lookups take no filter arguments.
    /// </summary>
    Task<ICollection<SourceTypeModel>> GetSourceTypesAsync(CancellationToken cancellationToken = default);
    Task<ICollection<SourceAuthorityModel>> GetAuthorityLevelsAsync(CancellationToken cancellationToken = default);
}
