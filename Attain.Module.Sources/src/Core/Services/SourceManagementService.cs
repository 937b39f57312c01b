/*
 * Acts as one entry point for source and artifact management: source CRUD and listing, artifact
 * upload, download, linking and integrity checks, summary generation, links between sources and
 * achievements, and reference data. Every method hands its arguments unchanged to one injected
 * ISourceManagementUtilityService and returns the task it gets back without awaiting it. The class
 * holds no state beyond that reference and imposes no call order of its own. Because nothing is
 * awaited here, an exception the utility throws before producing a task reaches the caller
 * directly rather than through the task.
 */
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Core.Utility;
using Attain.Module.Sources.Contract.Services;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract;

namespace Attain.Module.Sources.Core.Services;

/// <summary>
/// The export lists ISourceManagementService and ISourcesCoreUtilityService with singleton scope.
/// Since the class keeps no per-call state, sharing one instance across callers needs nothing extra
/// here.
/// </summary>
[ServiceExport(typeof(ISourceManagementService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilterAttribute]
public class SourceManagementService : SourcesCoreService, ISourceManagementService
{
    private readonly ISourceManagementUtilityService _utility;

    public SourceManagementService(SourcesCoreDependencies coreDependencies, ISourceManagementUtilityService utility) : base(coreDependencies)
    {
        _utility = utility;
    }

    public Task<SourceModel> GetSourceDefaultAsync(CancellationToken cancellationToken = default)
        => _utility.GetSourceDefaultAsync(cancellationToken);

    /// <summary>
    /// Takes a full SourceModel, but the task yields a SourceItemModel, the same type that
    /// ListSourcesAsync returns, rather than the input model.
    /// </summary>
    public Task<SourceItemModel> CreateSourceAsync(SourceModel source, CancellationToken cancellationToken = default)
        => _utility.CreateSourceAsync(source, cancellationToken);

    public Task<SourceModel> GetSourceByIdAsync(int sourceId, CancellationToken cancellationToken = default)
        => _utility.GetSourceByIdAsync(sourceId, cancellationToken);

    public Task<SourceModel> UpdateSourceAsync(SourceModel source, CancellationToken cancellationToken = default)
        => _utility.UpdateSourceAsync(source, cancellationToken);

    /// <summary>
    /// The deleteArtifacts flag and the checksum pass to the utility as given; nothing here
    /// compares the checksum with anything.
    /// </summary>
    public Task<bool> DeleteSourceAsync(int sourceId, bool deleteArtifacts, string checksum, CancellationToken cancellationToken = default)
        => _utility.DeleteSourceAsync(sourceId, deleteArtifacts, checksum, cancellationToken);

    /// <summary>
    /// All filters default to null and paging to skip 0, take 50, so a bare call passes exactly
    /// those values. C# fills optional arguments at the call site, so callers holding
    /// ISourceManagementService get that interface's defaults, not these.
    /// </summary>
    public Task<ICollection<SourceItemModel>> ListSourcesAsync(string searchTerm = null, int? statusId = null, int? sourceTypeId = null, int? authorityLevelId = null, int skip = 0, int take = 50, CancellationToken cancellationToken = default)
        => _utility.ListSourcesAsync(searchTerm, statusId, sourceTypeId, authorityLevelId, skip, take, cancellationToken);

    // Artifact operations
    public Task<ArtifactModel> CreateWebArtifactAsync(int sourceId, ArtifactModel artifact, CancellationToken cancellationToken = default)
        => _utility.CreateWebArtifactAsync(sourceId, artifact, cancellationToken);

    /// <summary>
    /// The file stream is handed to the utility as is; it is not read, rewound or disposed here.
    /// </summary>
    public Task<ArtifactModel> UploadArtifactAsync(int sourceId, string fileName, string contentType, Stream fileStream, CancellationToken cancellationToken = default)
        => _utility.UploadArtifactAsync(sourceId, fileName, contentType, fileStream, cancellationToken);

    /// <summary>
    /// The remote IP and user agent are forwarded with the artifact id, and the Stream the utility
    /// returns reaches the caller unchanged.
    /// </summary>
    public Task<Stream> DownloadArtifactAsync(int artifactId, string remoteIp, string userAgent, CancellationToken cancellationToken = default)
        => _utility.DownloadArtifactAsync(artifactId, remoteIp, userAgent, cancellationToken);

    public Task LinkArtifactToSourceAsync(int artifactId, int sourceId, CancellationToken cancellationToken = default)
        => _utility.LinkArtifactToSourceAsync(artifactId, sourceId, cancellationToken);

    public Task UnlinkArtifactFromSourceAsync(int artifactId, CancellationToken cancellationToken = default)
        => _utility.UnlinkArtifactFromSourceAsync(artifactId, cancellationToken);

    public Task<ICollection<ArtifactModel>> GetArtifactsBySourceAsync(int sourceId, CancellationToken cancellationToken = default)
        => _utility.GetArtifactsBySourceAsync(sourceId, cancellationToken);

    public Task<ArtifactModel> GetArtifactByIdAsync(int artifactId, CancellationToken cancellationToken = default)
        => _utility.GetArtifactByIdAsync(artifactId, cancellationToken);

    public Task<ICollection<ArtifactModel>> GetArtifactsByContentHashAsync(string contentHash, CancellationToken cancellationToken = default)
        => _utility.GetArtifactsByContentHashAsync(contentHash, cancellationToken);

    public Task<ArtifactStatisticsModel> GetArtifactStatisticsBySourceAsync(int sourceId, CancellationToken cancellationToken = default)
        => _utility.GetArtifactStatisticsBySourceAsync(sourceId, cancellationToken);

    /// <summary>
    /// Returns the utility's ArtifactModel rather than a bool as DeleteSourceAsync does; the
    /// checkum argument passes through untouched.
    /// </summary>
    public Task<ArtifactModel> DeleteArtifactByIdAsync(int artifactId, string checkum, CancellationToken cancellationToken = default)
        => _utility.DeleteArtifactByIdAsync(artifactId, checkum, cancellationToken);

    /// <summary>
    /// Checks one artifact and yields a bool, while ValidateSourceArtifactsAsync below covers a
    /// whole source and yields a collection of ints.
    /// </summary>
    public Task<bool> ValidateArtifactIntegrityAsync(int artifactId, CancellationToken cancellationToken = default)
        => _utility.ValidateArtifactIntegrityAsync(artifactId, cancellationToken);

    public Task<ICollection<int>> ValidateSourceArtifactsAsync(int sourceId, CancellationToken cancellationToken = default)
        => _utility.ValidateSourceArtifactsAsync(sourceId, cancellationToken);

    /// <summary>
    /// Both ids go to the utility in the order given, sourceId first, then targetSourceId; nothing
    /// here catches them being swapped at a call site.
    /// </summary>
    public Task<int> MoveAllArtifactsAsync(int sourceId, int targetSourceId, CancellationToken cancellationToken = default)
        => _utility.MoveAllArtifactsAsync(sourceId, targetSourceId, cancellationToken);

    // Source summary operations
    public Task<SourceSummaryModel> GetSourceSummaryAsync(int sourceId, CancellationToken cancellationToken = default)
        => _utility.GetSourceSummaryAsync(sourceId, cancellationToken);

    // Summarization operations
    public Task<SummarizationResultModel> GenerateSummariesAsync(int sourceId, IProgressHandler progressHandler, CancellationToken cancellationToken = default)
        => _utility.GenerateSummariesAsync(sourceId, progressHandler, cancellationToken);

    /// <summary>
    /// Both summarization methods here go to the source-management utility, not to the
    /// ISummarizationUtilityService that SummarizationService wraps, so the matching signatures do
    /// not share a call target. When omitted, types and progressHandler default to null and are
    /// forwarded as null.
    /// </summary>
    public Task<List<TypedSummaryResultModel>> GenerateTypedSummariesAsync(int sourceId, string[] types = null, IProgressHandler progressHandler = null, CancellationToken cancellationToken = default)
        => _utility.GenerateTypedSummariesAsync(sourceId, types, progressHandler, cancellationToken);

    // Source-achievement link operations
    public Task<SourceRecordLinkModel> CreateSourceAchievementLinkAsync(SourceRecordLinkModel model, CancellationToken cancellationToken = default)
        => _utility.CreateSourceAchievementLinkAsync(model, cancellationToken);

    public Task<SourceRecordLinkModel> GetSourceAchievementLinkByIdAsync(int linkId, CancellationToken cancellationToken = default)
        => _utility.GetSourceAchievementLinkByIdAsync(linkId, cancellationToken);

    public Task<ICollection<SourceRecordLinkModel>> GetLinksBySourceAsync(int sourceId, CancellationToken cancellationToken = default)
        => _utility.GetLinksBySourceAsync(sourceId, cancellationToken);

    public Task<ICollection<SourceRecordLinkModel>> GetLinksByAchievementAsync(int achievementId, CancellationToken cancellationToken = default)
        => _utility.GetLinksByAchievementAsync(achievementId, cancellationToken);

    public Task<SourceRecordLinkModel> UpdateSourceAchievementLinkAsync(SourceRecordLinkModel model, CancellationToken cancellationToken = default)
        => _utility.UpdateSourceAchievementLinkAsync(model, cancellationToken);

    public Task DeleteSourceAchievementLinkAsync(int linkId, CancellationToken cancellationToken = default)
        => _utility.DeleteSourceAchievementLinkAsync(linkId, cancellationToken);

    // Reference data operations
    public Task<ICollection<SourceTypeModel>> GetSourceTypesAsync(CancellationToken cancellationToken = default)
        => _utility.GetSourceTypesAsync(cancellationToken);

    public Task<ICollection<SourceAuthorityModel>> GetAuthorityLevelsAsync(CancellationToken cancellationToken = default)
        => _utility.GetAuthorityLevelsAsync(cancellationToken);
}
