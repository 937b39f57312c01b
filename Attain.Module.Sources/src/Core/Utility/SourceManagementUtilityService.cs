/*
 * Serves the create, read, update and delete calls for sources, their artifacts and
 * source-achievement links, querying the Db sets directly; every method that writes saves its
 * changes before it returns. Source creation fills missing lookup ids from GetSourceDefaultAsync,
 * which reads the status, source type and authority lookups. Artifact rows and stored files are
 * kept in step: an upload saves the row first so the file key can use its id, and deletes remove
 * files before rows. The ContentHash written at creation is what the artifact delete check, the
 * hash lookup, the statistics and the integrity validation compare against.
 */
using System.Linq.Expressions;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Amazon.S3;
using Attain.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Module.Sources.Contract;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Converters.M2E;
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Sources.Core.Utility
{
    /// <summary>
    /// Sources, their artifacts and their links to records (achievements) over the Sources storage.
    /// Artifact files live in the S3 artifact store (<see cref="IS3FileStorageService"/>), keyed by
    /// the artifact's StoragePath; their ContentHash is the SHA-256 (lower-case hex) of the file, or
    /// of the URL for web artifacts, which keep no file. A source is deleted by moving it to the
    /// Archived status (no deleted status is seeded); its checksum is the CRC32 of
    /// "{id}:{title}:{createdBy}", as for attachments.
    /// </summary>
    [ServiceExport(typeof(ISourceManagementUtilityService), typeof(ISourcesCoreUtilityService))]
    [ServiceFilter]
    public class SourceManagementUtilityService : SourcesCoreUtilityService, ISourceManagementUtilityService
    {
        /// <summary>
        /// Written into HashAlgorithm next to every hash that ComputeHash or the integrity check
        /// produces.
        /// </summary>
        private const string HashAlgorithmName = "SHA-256";
        /// <summary>
        /// Uploads always get ArtifactTypeFile; web artifacts get ArtifactTypeUrl unless the
        /// incoming model already carries a type.
        /// </summary>
        private const string ArtifactTypeFile = "01";
        private const string ArtifactTypeUrl = "02";

        /// <summary>
        /// Used for upload, download, delete and the integrity re-hash; an artifact's StoragePath
        /// holds the key this store returned on upload.
        /// </summary>
        private readonly IS3FileStorageService _fileStorage;

        public SourceManagementUtilityService(
            SourcesCoreDependencies coreDependencies,
            IS3FileStorageService fileStorage) : base(coreDependencies)
        {
            _fileStorage = fileStorage;
        }

        #region sources

        [LogBefore("get source default")]
        public async Task<SourceModel> GetSourceDefaultAsync(CancellationToken cancellationToken = default)
        {
            // Each default may come back null when its lookup is missing or empty: no Proposed
            // status, no active source type, or no active authority level.
            var status = await GetStatusAsync(SourceStatusInternalRef.Proposed, cancellationToken);
            var types = await GetSourceTypesAsync(cancellationToken);
            var levels = await GetAuthorityLevelsAsync(cancellationToken);
            // The source type is the first active one by Order and then Id. The authority level is
            // filtered to active rows here because GetAuthorityLevelsAsync also returns inactive
            // ones, and the lowest Rank wins.
            return new SourceModel
            {
                SourceType = types.FirstOrDefault(),
                Status = status?.ToItemModelLight(),
                AuthorityLevel = levels.Where(l => l.Active).OrderBy(l => l.Rank).FirstOrDefault()
            };
        }

        [LogBefore("create source")]
        public async Task<SourceItemModel> CreateSourceAsync(SourceModel source, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(source);
            var entity = source.ToEntity();
            // A zero id makes the database assign the key, whatever id the model carried.
            entity.Id = 0;
            // A lookup id of 0 means the caller did not choose one. Defaults are read only when at
            // least one is missing. Example: type 3 with status 0 and authority 0 keeps type 3 and
            // takes the Proposed status and the lowest-rank active authority. A default that is
            // itself missing leaves the id at 0.
            if (entity.SourceTypeId == 0 || entity.StatusId == 0 || entity.AuthorityLevelId == 0)
            {
                var defaults = await GetSourceDefaultAsync(cancellationToken);
                if (entity.SourceTypeId == 0) entity.SourceTypeId = defaults.SourceType?.Id ?? 0;
                if (entity.StatusId == 0) entity.StatusId = defaults.Status?.Id ?? 0;
                if (entity.AuthorityLevelId == 0) entity.AuthorityLevelId = defaults.AuthorityLevel?.Id ?? 0;
            }

            Db.Set<SOUSource>().Add(entity);
            await Db.SaveChangesAsync(cancellationToken);
            // The saved row is read back through the ToItemModel projection so the type, status
            // and authority titles are filled in.
            return await GetSourceItemAsync(entity.Id, cancellationToken);
        }

        [LogBefore("get source #{sourceId}")]
        public async Task<SourceModel?> GetSourceByIdAsync(int sourceId, CancellationToken cancellationToken = default)
        {
            // The three navigations are included because the returned model maps them through
            // ToModel and ToItemModelLight.
            var source = await Db.Set<SOUSource>()
                .AsNoTracking()
                .Include(s => s.SourceType)
                .Include(s => s.Status)
                .Include(s => s.AuthorityLevel)
                .FirstOrDefaultAsync(s => s.Id == sourceId, cancellationToken);
            if (source == null)
                return null;

            // Picks the newest short summary by GeneratedAt, with the higher Id winning a tie;
            // SummaryText is null when the source has none.
            var summaryText = await Db.Set<SOUSourceSummary>()
                .AsNoTracking()
                .Where(s => s.SourceId == sourceId && s.SummaryType == SourceSummaryTypeRef.Short)
                .OrderByDescending(s => s.GeneratedAt)
                .ThenByDescending(s => s.Id)
                .Select(s => s.SummaryText)
                .FirstOrDefaultAsync(cancellationToken);

            return new SourceModel
            {
                Id = source.Id,
                Title = source.Title,
                Description = source.Description,
                SourceType = ToModel(source.SourceType),
                Status = source.Status?.ToItemModelLight(),
                AuthorityLevel = ToModel(source.AuthorityLevel),
                SummaryText = summaryText
            };
        }

        [LogBefore("update source")]
        public async Task<SourceModel> UpdateSourceAsync(SourceModel source, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(source);
            var changes = source.ToEntity();
            // Loaded with tracking so that SaveChangesAsync writes the property changes below.
            var entity = await Db.Set<SOUSource>().FirstOrDefaultAsync(s => s.Id == source.Id, cancellationToken)
                ?? throw new AttainException($"Source #{source.Id} not found.");

            // Title and Description are always overwritten, even with null. Each lookup id is
            // copied only when nonzero, so sending 0 keeps the stored value.
            entity.Title = changes.Title;
            entity.Description = changes.Description;
            if (changes.SourceTypeId != 0) entity.SourceTypeId = changes.SourceTypeId;
            if (changes.StatusId != 0) entity.StatusId = changes.StatusId;
            if (changes.AuthorityLevelId != 0) entity.AuthorityLevelId = changes.AuthorityLevelId;
            await Db.SaveChangesAsync(cancellationToken);

            // Re-read so the result carries the included lookups and the latest short summary.
            return await GetSourceByIdAsync(entity.Id, cancellationToken);
        }

        [LogBefore("delete source #{sourceId} (artifacts too: {deleteArtifacts})")]
        public async Task<bool> DeleteSourceAsync(int sourceId, bool deleteArtifacts, string checksum, CancellationToken cancellationToken = default)
        {
            // Returns false, without throwing, when the source is missing, the Archived status is
            // not seeded, or the source is already archived. A repeated delete therefore returns
            // false.
            var archived = await GetStatusAsync(SourceStatusInternalRef.Archived, cancellationToken);
            var entity = await Db.Set<SOUSource>().FirstOrDefaultAsync(s => s.Id == sourceId, cancellationToken);
            if (entity == null || archived == null || entity.StatusId == archived.Id)
                return false;

            // The checksum is recomputed from the current id, title and creator, so a title
            // changed since the caller read the source makes the check fail. A null checksum, or
            // one that passes neither Crc32 check, raises DataConflictException before anything is
            // touched.
            var stored = Crc32.For($"{entity.Id}:{entity.Title}:{entity.CreatedBy}");
            if (checksum == null || !(Crc32.IsValid(stored, checksum) || Crc32.IsReverseValid(stored, checksum)))
                throw new DataConflictException($"Source #{sourceId} was changed or the checksum is wrong.");

            // Files are deleted one by one before any row is removed. Artifacts with an empty
            // StoragePath have no stored file to delete.
            if (deleteArtifacts)
            {
                var artifacts = await Db.Set<SOUArtifact>().Where(a => a.SourceId == sourceId).ToListAsync(cancellationToken);
                foreach (var artifact in artifacts.Where(a => !string.IsNullOrEmpty(a.StoragePath)))
                    await _fileStorage.DeleteArtifactAsync(artifact.StoragePath, cancellationToken);
                // The artifact row removals and the status change are written together by the
                // single SaveChangesAsync below. An exception from storage therefore leaves every
                // row and the status unsaved.
                Db.Set<SOUArtifact>().RemoveRange(artifacts);
            }

            // Deletion is a status change only; the source row stays in the table.
            entity.StatusId = archived.Id;
            await Db.SaveChangesAsync(cancellationToken);
            return true;
        }

        [LogBefore("list sources")]
        public async Task<ICollection<SourceItemModel>> ListSourcesAsync(
            string? searchTerm = null,
            int? statusId = null,
            int? sourceTypeId = null,
            int? authorityLevelId = null,
            int skip = 0,
            int take = 50,
            CancellationToken cancellationToken = default)
        {
            var query = Db.Set<SOUSource>().AsNoTracking();
            // An explicit status filter matches that status exactly, including Archived, which is
            // the only way to list archived sources.
            if (statusId.HasValue)
            {
                query = query.Where(s => s.StatusId == statusId.Value);
            }
            else
            {
                // Without a status filter the deleted (archived) sources stay out.
                var archived = await GetStatusAsync(SourceStatusInternalRef.Archived, cancellationToken);
                // When the Archived status is not seeded, no source is hidden.
                if (archived != null)
                    query = query.Where(s => s.StatusId != archived.Id);
            }
            if (sourceTypeId.HasValue)
                query = query.Where(s => s.SourceTypeId == sourceTypeId.Value);
            if (authorityLevelId.HasValue)
                query = query.Where(s => s.AuthorityLevelId == authorityLevelId.Value);
            // The search term is matched against the title, and against the description only when
            // one is set.
            if (!string.IsNullOrWhiteSpace(searchTerm))
                query = query.Where(s => s.Title.Contains(searchTerm) || (s.Description != null && s.Description.Contains(searchTerm)));

            // Ordering by title and then Id gives a stable order for paging. A negative skip or
            // take is clamped to 0, so take -5 returns an empty list.
            return await query
                .OrderBy(s => s.Title)
                .ThenBy(s => s.Id)
                .Skip(Math.Max(skip, 0))
                .Take(Math.Max(take, 0))
                .Select(ToItemModel)
                .ToListAsync(cancellationToken);
        }

        [LogBefore("get source #{sourceId} summary")]
        public async Task<SourceSummaryModel> GetSourceSummaryAsync(int sourceId, CancellationToken cancellationToken = default)
        {
            // Returns null when the source does not exist.
            var item = await GetSourceItemAsync(sourceId, cancellationToken);
            if (item == null)
                return null;

            // The artifact count, total size and latest retrieval date come from the same
            // per-source statistics that GetArtifactStatisticsBySourceAsync returns.
            var stats = await GetArtifactStatisticsBySourceAsync(sourceId, cancellationToken);
            return new SourceSummaryModel
            {
                Source = item,
                ArtifactCount = stats.TotalCount,
                TotalSizeBytes = stats.TotalSizeBytes,
                LatestArtifactDate = stats.LatestRetrievedAt
            };
        }

        public Task<SummarizationResultModel> GenerateSummariesAsync(int sourceId, IProgressHandler progressHandler, CancellationToken cancellationToken = default)
            => throw new NotSupportedException("Summary generation needs an ISummarizationUtilityService, which has no implementation.");

        public Task<List<TypedSummaryResultModel>> GenerateTypedSummariesAsync(int sourceId, string[]? types = null, IProgressHandler? progressHandler = null, CancellationToken cancellationToken = default)
            => throw new NotSupportedException("Summary generation needs an ISummarizationUtilityService, which has no implementation.");

        #endregion

        #region artifacts

        [LogBefore("create web artifact for source #{sourceId}")]
        public async Task<ArtifactModel> CreateWebArtifactAsync(int sourceId, ArtifactModel artifact, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(artifact);
            var entity = artifact.ToEntity();
            entity.Id = 0;
            // The sourceId argument always replaces whatever source the model named.
            entity.SourceId = sourceId;
            entity.ArtifactType = string.IsNullOrEmpty(entity.ArtifactType) ? ArtifactTypeUrl : entity.ArtifactType;
            // An empty StoragePath marks the artifact as having no stored file.
            // DownloadArtifactAsync then returns null and IsIntactAsync hashes the URL instead of
            // a file.
            entity.StoragePath ??= string.Empty;
            entity.ContentType ??= "text/html";
            entity.UploadMethod ??= string.Empty;
            // Without a supplied hash, the SHA-256 of the UTF-8 URL is used, so two web artifacts
            // with the same OriginalUri share a ContentHash and GetArtifactsByContentHashAsync
            // finds both. A supplied hash is kept as given, and only a missing algorithm name is
            // filled in.
            if (string.IsNullOrEmpty(entity.ContentHash))
            {
                entity.ContentHash = ComputeHash(Encoding.UTF8.GetBytes(entity.OriginalUri ?? string.Empty));
                entity.HashAlgorithm = HashAlgorithmName;
            }
            else if (string.IsNullOrEmpty(entity.HashAlgorithm))
            {
                entity.HashAlgorithm = HashAlgorithmName;
            }
            // A RetrievedAt left at its default value becomes the current UTC time.
            if (entity.RetrievedAt == default)
                entity.RetrievedAt = DateTime.UtcNow;

            Db.Set<SOUArtifact>().Add(entity);
            await Db.SaveChangesAsync(cancellationToken);
            return ToModel(entity);
        }

        [LogBefore("upload artifact {fileName} to source #{sourceId}")]
        public async Task<ArtifactModel> UploadArtifactAsync(int sourceId, string fileName, string contentType, Stream fileStream, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(fileStream);
            // The whole upload is buffered in memory so it can be hashed and measured, then sent
            // to storage from the same buffer.
            using var content = new MemoryStream();
            await fileStream.CopyToAsync(content, cancellationToken);

            // StoragePath stays empty until the file reaches storage.
            var entity = new SOUArtifact
            {
                SourceId = sourceId,
                ArtifactType = ArtifactTypeFile,
                OriginalUri = fileName,
                StoragePath = string.Empty,
                ContentHash = ComputeHash(content.ToArray()),
                HashAlgorithm = HashAlgorithmName,
                ContentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType,
                FileSize = content.Length,
                RetrievedAt = DateTime.UtcNow,
                UploadMethod = "Direct"
            };
            Db.Set<SOUArtifact>().Add(entity);
            // The first save assigns entity.Id, which the storage key needs.
            await Db.SaveChangesAsync(cancellationToken);

            // The object key carries the artifact id, so the row is saved first.
            try
            {
                // CopyToAsync left the buffer positioned at its end. Without the reset, the
                // storage call would read no bytes.
                content.Position = 0;
                entity.StoragePath = await _fileStorage.UploadArtifactAsync(entity.Id, fileName, entity.ContentType, content, cancellationToken);
            }
            catch
            {
                // The row is removed with CancellationToken.None, so a cancelled request still
                // removes the row, and the original exception is rethrown.
                Db.Set<SOUArtifact>().Remove(entity);
                await Db.SaveChangesAsync(CancellationToken.None);
                throw;
            }
            // The second save records the StoragePath that storage returned.
            await Db.SaveChangesAsync(cancellationToken);
            return ToModel(entity);
        }

        [LogBefore("download artifact #{artifactId}")]
        public async Task<Stream?> DownloadArtifactAsync(int artifactId, string? remoteIp, string? userAgent, CancellationToken cancellationToken = default)
        {
            var artifact = await Db.Set<SOUArtifact>().AsNoTracking().FirstOrDefaultAsync(a => a.Id == artifactId, cancellationToken);
            // Returns null both for an unknown artifact and for one without a stored file, such as
            // a web artifact.
            if (artifact == null || string.IsNullOrEmpty(artifact.StoragePath))
                return null;

            var stream = await _fileStorage.DownloadArtifactAsync(artifact.StoragePath, cancellationToken);
            // The access log row is added only after storage returned a stream, so a failed
            // download leaves no log entry. AccountId is null when there is no current account.
            Db.Set<SOUArtifactAccessLog>().Add(new SOUArtifactAccessLog
            {
                ArtifactId = artifactId,
                AccountId = AccountContext?.Current?.Id,
                AccessedAt = DateTime.UtcNow,
                Action = "Download",
                Success = true,
                RemoteIp = remoteIp,
                UserAgent = userAgent
            });
            await Db.SaveChangesAsync(cancellationToken);
            // The stream is not disposed here; ownership passes to the caller.
            return stream;
        }

        [LogBefore("link artifact #{artifactId} to source #{sourceId}")]
        public async Task LinkArtifactToSourceAsync(int artifactId, int sourceId, CancellationToken cancellationToken = default)
        {
            // Reassigns the tracked artifact to the given source; a missing artifact raises
            // AttainException.
            var artifact = await Db.Set<SOUArtifact>().FirstOrDefaultAsync(a => a.Id == artifactId, cancellationToken)
                ?? throw new AttainException($"Artifact #{artifactId} not found.");
            artifact.SourceId = sourceId;
            await Db.SaveChangesAsync(cancellationToken);
        }

        public Task UnlinkArtifactFromSourceAsync(int artifactId, CancellationToken cancellationToken = default)
            => throw new NotSupportedException("An artifact always belongs to a source (SOUArtifact.SourceId is required); link it to another source instead.");

        [LogBefore("get artifacts of source #{sourceId}")]
        public async Task<ICollection<ArtifactModel>> GetArtifactsBySourceAsync(int sourceId, CancellationToken cancellationToken = default)
        {
            var artifacts = await Db.Set<SOUArtifact>()
                .AsNoTracking()
                .Where(a => a.SourceId == sourceId)
                .OrderBy(a => a.Id)
                .ToListAsync(cancellationToken);
            return artifacts.Select(ToModel).ToList();
        }

        [LogBefore("get artifact #{artifactId}")]
        public async Task<ArtifactModel?> GetArtifactByIdAsync(int artifactId, CancellationToken cancellationToken = default)
        {
            var artifact = await Db.Set<SOUArtifact>()
                .AsNoTracking()
                .Include(a => a.ArtifactTexts)
                .FirstOrDefaultAsync(a => a.Id == artifactId, cancellationToken);
            if (artifact == null)
                return null;

            var model = ToModel(artifact);
            // Extracted texts are returned in Id order; GetArtifactsBySourceAsync and
            // GetArtifactsByContentHashAsync leave Texts unset.
            model.Texts = artifact.ArtifactTexts
                .OrderBy(t => t.Id)
                .Select(t => new ArtifactTextModel
                {
                    Id = t.Id,
                    ArtifactId = t.ArtifactId,
                    ExtractedText = t.ExtractedText,
                    ExtractionMethod = t.ExtractionMethod,
                    ExtractedAt = t.ExtractedAt,
                    IsComplete = t.IsComplete,
                    CharacterCount = t.CharacterCount
                })
                .ToList();
            return model;
        }

        [LogBefore("get artifacts by content hash")]
        public async Task<ICollection<ArtifactModel>> GetArtifactsByContentHashAsync(string contentHash, CancellationToken cancellationToken = default)
        {
            // Hashes this class computes are lower-case hex.
            var artifacts = await Db.Set<SOUArtifact>()
                .AsNoTracking()
                .Where(a => a.ContentHash == contentHash)
                .OrderBy(a => a.Id)
                .ToListAsync(cancellationToken);
            return artifacts.Select(ToModel).ToList();
        }

        [LogBefore("get artifact statistics of source #{sourceId}")]
        public async Task<ArtifactStatisticsModel> GetArtifactStatisticsBySourceAsync(int sourceId, CancellationToken cancellationToken = default)
        {
            // Only the three columns used below are loaded, and the totals are computed in memory.
            var rows = await Db.Set<SOUArtifact>()
                .AsNoTracking()
                .Where(a => a.SourceId == sourceId)
                .Select(a => new { a.FileSize, a.RetrievedAt, a.ContentHash })
                .ToListAsync(cancellationToken);

            // The Count checks keep Min and Max off an empty list and return null dates instead.
            // Example: three artifacts with hashes h1, h1 and h2 give TotalCount 3 and
            // UniqueFileCount 2.
            return new ArtifactStatisticsModel
            {
                TotalCount = rows.Count,
                TotalSizeBytes = rows.Sum(a => a.FileSize),
                EarliestRetrievedAt = rows.Count == 0 ? null : rows.Min(a => a.RetrievedAt),
                LatestRetrievedAt = rows.Count == 0 ? null : rows.Max(a => a.RetrievedAt),
                UniqueFileCount = rows.Select(a => a.ContentHash).Distinct().Count()
            };
        }

        [LogBefore("delete artifact #{artifactId}")]
        public async Task<ArtifactModel> DeleteArtifactByIdAsync(int artifactId, string checkum, CancellationToken cancellationToken = default)
        {
            var artifact = await Db.Set<SOUArtifact>().FirstOrDefaultAsync(a => a.Id == artifactId, cancellationToken)
                ?? throw new AttainException($"Artifact #{artifactId} not found.");
            // The checksum for an artifact delete is its ContentHash, compared case-insensitively,
            // so upper-case hex also matches.
            if (!string.Equals(artifact.ContentHash, checkum, StringComparison.OrdinalIgnoreCase))
                throw new DataConflictException($"Artifact #{artifactId}: the checksum does not match its content hash.");

            // The stored file goes first. If storage throws, the row is not removed.
            if (!string.IsNullOrEmpty(artifact.StoragePath))
                await _fileStorage.DeleteArtifactAsync(artifact.StoragePath, cancellationToken);
            Db.Set<SOUArtifact>().Remove(artifact);
            await Db.SaveChangesAsync(cancellationToken);
            // The returned model describes the row that was just deleted, id included.
            return ToModel(artifact);
        }

        [LogBefore("validate integrity of artifact #{artifactId}")]
        public async Task<bool> ValidateArtifactIntegrityAsync(int artifactId, CancellationToken cancellationToken = default)
        {
            var artifact = await Db.Set<SOUArtifact>().AsNoTracking().FirstOrDefaultAsync(a => a.Id == artifactId, cancellationToken);
            // An unknown artifact counts as not intact.
            return artifact != null && await IsIntactAsync(artifact, cancellationToken);
        }

        [LogBefore("validate artifacts of source #{sourceId}")]
        public async Task<ICollection<int>> ValidateSourceArtifactsAsync(int sourceId, CancellationToken cancellationToken = default)
        {
            var artifacts = await Db.Set<SOUArtifact>()
                .AsNoTracking()
                .Where(a => a.SourceId == sourceId)
                .OrderBy(a => a.Id)
                .ToListAsync(cancellationToken);

            var corrupted = new List<int>();
            // Artifacts are checked one at a time in Id order. Ids with a mismatched hash or a
            // missing file are collected. Any other storage error propagates and ends the whole
            // validation.
            foreach (var artifact in artifacts)
            {
                if (!await IsIntactAsync(artifact, cancellationToken))
                    corrupted.Add(artifact.Id);
            }
            return corrupted;
        }

        [LogBefore("move artifacts of source #{sourceId} to source #{targetSourceId}")]
        public async Task<int> MoveAllArtifactsAsync(int sourceId, int targetSourceId, CancellationToken cancellationToken = default)
        {
            // All the moves are written in one save. The count is the number of artifacts found
            // under the old source, 0 when it has none.
            var artifacts = await Db.Set<SOUArtifact>().Where(a => a.SourceId == sourceId).ToListAsync(cancellationToken);
            foreach (var artifact in artifacts)
                artifact.SourceId = targetSourceId;
            await Db.SaveChangesAsync(cancellationToken);
            return artifacts.Count;
        }

        #endregion

        #region source-achievement links

        [LogBefore("link source #{model.SourceId} to achievement #{model.AchId}")]
        public async Task<SourceRecordLinkModel> CreateSourceAchievementLinkAsync(SourceRecordLinkModel model, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(model);
            // A null LinkType is stored as an empty string.
            var link = new SOUSourceToAch
            {
                SourceId = model.SourceId,
                AchId = model.AchId,
                LinkType = model.LinkType ?? string.Empty,
                Notes = model.Notes
            };
            Db.Set<SOUSourceToAch>().Add(link);
            await Db.SaveChangesAsync(cancellationToken);
            // Re-read through GetLinksAsync so the source and achievement titles are filled in.
            return await GetSourceAchievementLinkByIdAsync(link.Id, cancellationToken);
        }

        [LogBefore("get source-achievement link #{linkId}")]
        public async Task<SourceRecordLinkModel> GetSourceAchievementLinkByIdAsync(int linkId, CancellationToken cancellationToken = default)
        {
            // Returns null when no link has that id.
            return (await GetLinksAsync(l => l.Id == linkId, cancellationToken)).FirstOrDefault();
        }

        [LogBefore("get achievement links of source #{sourceId}")]
        public Task<ICollection<SourceRecordLinkModel>> GetLinksBySourceAsync(int sourceId, CancellationToken cancellationToken = default)
            => GetLinksAsync(l => l.SourceId == sourceId, cancellationToken);

        [LogBefore("get source links of achievement #{achievementId}")]
        public Task<ICollection<SourceRecordLinkModel>> GetLinksByAchievementAsync(int achievementId, CancellationToken cancellationToken = default)
            => GetLinksAsync(l => l.AchId == achievementId, cancellationToken);

        [LogBefore("update source-achievement link #{model.Id}")]
        public async Task<SourceRecordLinkModel> UpdateSourceAchievementLinkAsync(SourceRecordLinkModel model, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(model);
            var link = await Db.Set<SOUSourceToAch>().FirstOrDefaultAsync(l => l.Id == model.Id, cancellationToken)
                ?? throw new AttainException($"Source-achievement link #{model.Id} not found.");
            // Only LinkType and Notes are updated; source and achievement ids in the model are
            // ignored.
            link.LinkType = model.LinkType ?? string.Empty;
            link.Notes = model.Notes;
            await Db.SaveChangesAsync(cancellationToken);
            return await GetSourceAchievementLinkByIdAsync(link.Id, cancellationToken);
        }

        [LogBefore("delete source-achievement link #{linkId}")]
        public async Task DeleteSourceAchievementLinkAsync(int linkId, CancellationToken cancellationToken = default)
        {
            var link = await Db.Set<SOUSourceToAch>().FirstOrDefaultAsync(l => l.Id == linkId, cancellationToken)
                ?? throw new AttainException($"Source-achievement link #{linkId} not found.");
            Db.Set<SOUSourceToAch>().Remove(link);
            await Db.SaveChangesAsync(cancellationToken);
        }

        #endregion

        #region lookups

        [LogBefore("get source types")]
        public async Task<ICollection<SourceTypeModel>> GetSourceTypesAsync(CancellationToken cancellationToken = default)
        {
            // Only active types are returned, by Order and then Id; the first one is what
            // GetSourceDefaultAsync uses.
            var types = await Db.Set<REFSourceType>()
                .AsNoTracking()
                .Where(t => t.Active)
                .OrderBy(t => t.Order)
                .ThenBy(t => t.Id)
                .ToListAsync(cancellationToken);
            return types.Select(ToModel).ToList();
        }

        [LogBefore("get authority levels")]
        public async Task<ICollection<SourceAuthorityModel>> GetAuthorityLevelsAsync(CancellationToken cancellationToken = default)
        {
            // Inactive levels are included; GetSourceDefaultAsync filters them out itself.
            var levels = await Db.Set<REFSourceAuthority>()
                .AsNoTracking()
                .OrderBy(l => l.Rank)
                .ThenBy(l => l.Id)
                .ToListAsync(cancellationToken);
            return levels.Select(ToModel).ToList();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Kept as an expression so EF Core translates it into the SQL query. Reading the type,
        /// status and authority titles inside it makes joins, so no Include is needed.
        /// </summary>
        private static readonly Expression<Func<SOUSource, SourceItemModel>> ToItemModel = s => new SourceItemModel
        {
            Id = s.Id,
            Title = s.Title,
            Description = s.Description,
            SourceTypeId = s.SourceTypeId,
            SourceTypeTitle = s.SourceType.Title,
            StatusId = s.StatusId,
            StatusTitle = s.Status.Title,
            AuthorityLevelId = s.AuthorityLevelId,
            AuthorityLevelTitle = s.AuthorityLevel.Title,
            AcceptedAt = s.AcceptedAt,
            AcceptedBy = s.AcceptedBy,
            CreatedAt = s.CreatedAt,
            CreatedBy = s.CreatedBy,
            ModifiedAt = s.ModifiedAt,
            ModifiedBy = s.ModifiedBy
        };

        /// <summary>
        /// Returns null when the source does not exist.
        /// </summary>
        private Task<SourceItemModel> GetSourceItemAsync(int sourceId, CancellationToken cancellationToken)
        {
            return Db.Set<SOUSource>()
                .AsNoTracking()
                .Where(s => s.Id == sourceId)
                .Select(ToItemModel)
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Returns null when no status with that internal ref is seeded; callers treat that as "not
        /// available".
        /// </summary>
        private Task<REFStatus> GetStatusAsync(string internalRef, CancellationToken cancellationToken)
        {
            return Db.Set<REFStatus>()
                .AsNoTracking()
                .FirstOrDefaultAsync(s => s.InternalRef == internalRef, cancellationToken);
        }

        /// <summary>
        /// Shared by every link lookup: the caller's filter runs in the database, results come in
        /// Id order, and source and achievement titles are joined in.
        /// </summary>
        private async Task<ICollection<SourceRecordLinkModel>> GetLinksAsync(
            Expression<Func<SOUSourceToAch, bool>> filter, CancellationToken cancellationToken)
        {
            return await Db.Set<SOUSourceToAch>()
                .AsNoTracking()
                .Where(filter)
                .OrderBy(l => l.Id)
                .Select(l => new SourceRecordLinkModel
                {
                    Id = l.Id,
                    SourceId = l.SourceId,
                    SourceTitle = l.Source.Title,
                    AchId = l.AchId,
                    AchTitle = l.Ach.Title,
                    LinkType = l.LinkType,
                    Notes = l.Notes
                })
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Recomputes the artifact's hash over its stored file (or its URL when it keeps no file)
        /// and compares it with the stored ContentHash. A file missing from storage is not intact.
        /// </summary>
        private async Task<bool> IsIntactAsync(SOUArtifact artifact, CancellationToken cancellationToken)
        {
            string hash;
            // Artifacts without a stored file are checked by hashing the UTF-8 URL, matching how
            // CreateWebArtifactAsync derives their hash.
            if (string.IsNullOrEmpty(artifact.StoragePath))
            {
                hash = ComputeHash(Encoding.UTF8.GetBytes(artifact.OriginalUri ?? string.Empty));
            }
            else
            {
                try
                {
                    // The downloaded stream is hashed as it is read and disposed afterwards.
                    await using var stream = await _fileStorage.DownloadArtifactAsync(artifact.StoragePath, cancellationToken);
                    using var sha = SHA256.Create();
                    hash = Convert.ToHexStringLower(await sha.ComputeHashAsync(stream, cancellationToken));
                }
                catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    // Only a NotFound from S3 is turned into a false result; any other storage
                    // error propagates to the caller.
                    Log.Warning("Artifact #{0}: its file {1} is missing from storage.", artifact.Id, artifact.StoragePath);
                    return false;
                }
            }

            // The recomputed hash is lower-case hex; the case-insensitive compare also accepts a
            // stored hash written in upper case.
            var intact = string.Equals(hash, artifact.ContentHash, StringComparison.OrdinalIgnoreCase);
            if (!intact)
                Log.Warning("Artifact #{0}: content hash mismatch.", artifact.Id);
            return intact;
        }

        /// <summary>
        /// Returns the lower-case hex form of the SHA-256 digest, always 64 characters.
        /// </summary>
        private static string ComputeHash(byte[] content) => Convert.ToHexStringLower(SHA256.HashData(content));

        /// <summary>
        /// Maps only the artifact's own columns; Texts is filled separately by
        /// GetArtifactByIdAsync.
        /// </summary>
        private static ArtifactModel ToModel(SOUArtifact a) => new()
        {
            Id = a.Id,
            SourceId = a.SourceId,
            ArtifactType = a.ArtifactType,
            OriginalUri = a.OriginalUri,
            StoragePath = a.StoragePath,
            ContentHash = a.ContentHash,
            HashAlgorithm = a.HashAlgorithm,
            ContentType = a.ContentType,
            FileSize = a.FileSize,
            RetrievedAt = a.RetrievedAt,
            UploadMethod = a.UploadMethod,
            CreatedAt = a.CreatedAt,
            CreatedBy = a.CreatedBy
        };

        /// <summary>
        /// A null lookup maps to null, so a source whose navigation did not load gets a null
        /// SourceType rather than an exception.
        /// </summary>
        private static SourceTypeModel ToModel(REFSourceType t) => t == null ? null : new()
        {
            Id = t.Id,
            Title = t.Title,
            InternalRef = t.InternalRef,
            Description = t.Description,
            Active = t.Active,
            Order = t.Order
        };

        /// <summary>
        /// A null authority level maps to null, in the same way as the source-type mapping.
        /// </summary>
        private static SourceAuthorityModel ToModel(REFSourceAuthority l) => l == null ? null : new()
        {
            Id = l.Id,
            Title = l.Title,
            InternalRef = l.InternalRef,
            Rank = l.Rank,
            Description = l.Description,
            Active = l.Active
        };

        #endregion
    }
}
