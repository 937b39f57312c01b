using System.Text;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.AI.Contract.Services;
using Attain.Module.Sources.Converters.E2M;
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Attain.Module.Sources.Core.Utility.AchSentenceLinkUtilityService;

namespace Attain.Module.Sources.Core.Utility
{
    /// <summary>
    /// Agentic relationship discovery between an achievement and accepted sources at the level of
    /// the artifacts' text chunks (the CORAchToArtifactChunk table, keyed on (achievement, chunk)):
    /// narrow candidate chunks by embedding similarity, then let the Worker AI model judge genuine
    /// relevance and give the reason for each link. Also lists the chunks linked to an achievement,
    /// grouped by source and artifact. The chunk-level peer of AchSentenceLinkUtilityService.
    /// </summary>
    [ServiceExport(typeof(IAchArtifactLinkUtilityService), typeof(ISourcesCoreUtilityService))]
    [ServiceFilter]
    public class AchArtifactLinkUtilityService : SourcesCoreUtilityService, IAchArtifactLinkUtilityService
    {
        private readonly IWorkerAIService _workerAI;

        // Pipeline constants: the broad retrieval floor, in-model judge batch size (chunks are
        // passages, so fewer per call than sentences), and per-chunk text cap in the judge prompt.
        private const double SimilarityFloor = 0.1;
        private const int JudgeBatchSize = 8;
        private const int JudgeSnippetMaxChars = 1500;

        // Output ceiling for each judge call.
        private const int JudgeMaxTokens = 1500;

        // Length of the preview snippet returned for each linked chunk.
        private const int SnippetMaxChars = 300;

        public AchArtifactLinkUtilityService(
            SourcesCoreDependencies coreDependencies,
            IWorkerAIService workerAI)
            : base(coreDependencies)
        {
            _workerAI = workerAI;
        }

        #region Queries

        [LogBefore("get artifact links for achievement #{achId}")]
        public async Task<AchArtifactsResultModel> GetAchArtifactsAsync(int achId, CancellationToken cancellationToken = default)
        {
            if (achId <= 0)
                throw new ArgumentException("Achievement ID must be greater than zero.", nameof(achId));

            var links = await Db.Set<CORAchToArtifactChunk>()
                .AsNoTracking()
                .Where(l => l.AchId == achId)
                .ToListAsync(cancellationToken);

            var result = new AchArtifactsResultModel { AchId = achId, HasLinks = links.Count > 0 };

            // Linked sources always appear, whether or not any chunk was linked, so a source's
            // 0-chunk outcome reads as intentional.
            result.LinkedSources = await BuildLinkedSourcesAsync(achId, links, cancellationToken);
            if (links.Count == 0)
                return result;

            var chunkIds = links.Select(l => l.ArtifactChunkId).Distinct().ToList();

            // Only the fields needed downstream are projected, so the chunk embeddings are never
            // loaded.
            var chunkById = (await Db.Set<SOUArtifactChunk>()
                    .AsNoTracking()
                    .Where(c => chunkIds.Contains(c.Id))
                    .Select(c => new ChunkLite(c.Id, c.Text, c.ChunkIndex, c.StartChar, c.ArtifactTextId))
                    .ToListAsync(cancellationToken))
                .ToDictionary(c => c.Id);

            var artifactTextIds = chunkById.Values.Select(c => c.ArtifactTextId).Distinct().ToList();
            var pageMarkers = (await Db.Set<SOUArtifactText>()
                    .AsNoTracking()
                    .Where(t => artifactTextIds.Contains(t.Id))
                    .Select(t => new { t.Id, t.ExtractedText })
                    .ToListAsync(cancellationToken))
                .ToDictionary(t => t.Id, t => PageMarkerHelper.Parse(t.ExtractedText));

            var sourceIds = links.Select(l => l.SourceId).Distinct().ToList();
            var artifactIds = links.Select(l => l.ArtifactId).Distinct().ToList();
            var sourceTitles = await Db.Set<SOUSource>()
                .AsNoTracking()
                .Where(s => sourceIds.Contains(s.Id))
                .ToDictionaryAsync(s => s.Id, s => s.Title, cancellationToken);
            var artifactNames = await Db.Set<SOUArtifact>()
                .AsNoTracking()
                .Where(a => artifactIds.Contains(a.Id))
                .ToDictionaryAsync(a => a.Id, a => a.OriginalUri, cancellationToken);

            result.Sources = links
                .GroupBy(l => l.SourceId)
                .Select(sourceGroup => new AchArtifactSourceGroupModel
                {
                    SourceId = sourceGroup.Key,
                    SourceTitle = sourceTitles.GetValueOrDefault(sourceGroup.Key),
                    Artifacts = sourceGroup
                        .GroupBy(l => l.ArtifactId)
                        .Select(artifactGroup => new AchArtifactGroupModel
                        {
                            ArtifactId = artifactGroup.Key,
                            ArtifactName = artifactNames.GetValueOrDefault(artifactGroup.Key),
                            // In document order: by extracted text, then chunk position.
                            Chunks = artifactGroup
                                .OrderBy(l => chunkById.TryGetValue(l.ArtifactChunkId, out var c) ? c.ArtifactTextId : int.MaxValue)
                                .ThenBy(l => chunkById.TryGetValue(l.ArtifactChunkId, out var c) ? c.ChunkIndex : int.MaxValue)
                                .Select(l => BuildLinkModel(l, chunkById, pageMarkers))
                                .ToList()
                        })
                        .ToList()
                })
                .ToList();

            return result;
        }

        /// <summary>
        /// Lists every source linked to the achievement, each annotated with whether it is accepted
        /// and its current linked-chunk count (0 when none yet).
        /// </summary>
        private async Task<List<AchLinkedSourceModel>> BuildLinkedSourcesAsync(
            int achId, List<CORAchToArtifactChunk> chunkLinks, CancellationToken cancellationToken)
        {
            var chunkCountBySource = chunkLinks
                .GroupBy(l => l.SourceId)
                .ToDictionary(g => g.Key, g => g.Count());

            var acceptedStatusId = await GetAcceptedStatusIdAsync(cancellationToken);

            var linked = await Db.Set<SOUSourceToAch>()
                .AsNoTracking()
                .Where(l => l.AchId == achId)
                .Join(Db.Set<SOUSource>().AsNoTracking(),
                    l => l.SourceId,
                    s => s.Id,
                    (l, s) => new { s.Id, s.Title, s.StatusId })
                .ToListAsync(cancellationToken);

            return linked
                .Select(s => new AchLinkedSourceModel
                {
                    SourceId = s.Id,
                    SourceTitle = s.Title,
                    Accepted = acceptedStatusId != 0 && s.StatusId == acceptedStatusId,
                    ChunkCount = chunkCountBySource.GetValueOrDefault(s.Id)
                })
                .OrderBy(s => s.SourceTitle)
                .ToList();
        }

        private AchArtifactLinkModel BuildLinkModel(
            CORAchToArtifactChunk link,
            Dictionary<int, ChunkLite> chunkById,
            Dictionary<int, List<PageMarker>> pageMarkers)
        {
            var model = link.ToLinkModel();

            if (chunkById.TryGetValue(link.ArtifactChunkId, out var c))
            {
                model.Snippet = BuildSnippet(c.Text);
                // The full text of the chunk behind the link (one link covers one chunk).
                model.Chunks = new[] { c.Text };

                if (pageMarkers.TryGetValue(c.ArtifactTextId, out var markers))
                    model.Page = PageMarkerHelper.ResolvePage(markers, c.StartChar);
            }

            return model;
        }

        /// <summary>
        /// A short preview of the chunk: page marker lines dropped, whitespace collapsed, cut at a
        /// word boundary.
        /// </summary>
        private static string BuildSnippet(string? text)
        {
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            text = System.Text.RegularExpressions.Regex.Replace(text, @"^\[Page \d+\][ \t]*\r?$", string.Empty, System.Text.RegularExpressions.RegexOptions.Multiline);
            var flat = string.Join(" ", text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
            if (flat.Length <= SnippetMaxChars) return flat;

            var cut = flat.LastIndexOf(' ', SnippetMaxChars);
            if (cut <= 0) cut = SnippetMaxChars;
            return flat.Substring(0, cut).TrimEnd() + "…";
        }

        #endregion

        #region Analysis

        [LogBefore("analyze achievement #{achId} against sources (artifacts)")]
        public async Task<AchArtifactsResultModel> AnalyzeAchAsync(
            int achId, int[] sourceIds, IProgressHandler? progressHandler = null, CancellationToken cancellationToken = default)
        {
            if (achId <= 0)
                throw new ArgumentException("Achievement ID must be greater than zero.", nameof(achId));

            var (achTitle, profile) = await BuildAchievementProfileAsync(Db, achId, cancellationToken)
                ?? throw new InvalidOperationException($"Achievement {achId} not found.");

            var scope = await ResolveScopeAsync(achId, sourceIds, progressHandler, cancellationToken);
            if (scope.Count == 0)
            {
                await ReportAsync(progressHandler, "warn", $"No accepted sources in scope for achievement {achId}; nothing to analyze.");
                return await GetAchArtifactsAsync(achId, cancellationToken);
            }

            var queryEmbedding = await _workerAI.GenerateEmbeddingAsync(profile);

            var overallLinked = 0;
            foreach (var sourceId in scope)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await ReportAsync(progressHandler, "info", $"Analyzing source {sourceId} ({scope.IndexOf(sourceId) + 1}/{scope.Count})...");

                var artifactByText = await Db.Set<SOUArtifactText>()
                    .AsNoTracking()
                    .Where(t => t.Artifact!.SourceId == sourceId)
                    .Select(t => new { t.Id, t.ArtifactId })
                    .ToListAsync(cancellationToken);

                if (artifactByText.Count == 0)
                {
                    await ReportAsync(progressHandler, "info", $"Source {sourceId} has no extracted text; skipping (link retained).");
                    continue;
                }

                var artifactTextIds = artifactByText.Select(x => x.Id).ToList();
                var artifactByTextMap = artifactByText.ToDictionary(x => x.Id, x => x.ArtifactId);

                // Load every chunk of the source's extracted texts, score by cosine similarity to
                // the achievement profile, keep those above the broad floor.
                var chunks = await Db.Set<SOUArtifactChunk>()
                    .AsNoTracking()
                    .Where(c => artifactTextIds.Contains(c.ArtifactTextId))
                    .ToListAsync(cancellationToken);

                var candidates = chunks
                    .Select(c => new ChunkCandidate(c.Id, artifactByTextMap.GetValueOrDefault(c.ArtifactTextId), c.Text, ComputeScore(c, queryEmbedding)))
                    .Where(c => c.Score >= SimilarityFloor)
                    .OrderByDescending(c => c.Score)
                    .ToList();

                // Re-score pass: clear prior unconfirmed auto links for this achievement + source only.
                var priorAutoLinks = await Db.Set<CORAchToArtifactChunk>()
                    .Where(l => l.AchId == achId && l.SourceId == sourceId
                        && l.LinkType == "Auto" && !l.Confirmed)
                    .ToListAsync(cancellationToken);
                if (priorAutoLinks.Count > 0)
                {
                    Db.Set<CORAchToArtifactChunk>().RemoveRange(priorAutoLinks);
                    await Db.SaveChangesAsync(cancellationToken);
                }

                if (candidates.Count == 0)
                {
                    await ReportAsync(progressHandler, "info", $"Source {sourceId}: no chunks above the similarity floor.");
                    continue;
                }

                // In-model judge: the Worker AI model decides which candidates genuinely relate and
                // writes the reason for each.
                await ReportAsync(progressHandler, "info", $"Source {sourceId}: judging {candidates.Count} candidate chunk(s)...");
                var verdicts = await JudgeCandidatesAsync(achTitle, profile, candidates, progressHandler, cancellationToken);

                var existingIds = (await Db.Set<CORAchToArtifactChunk>()
                    .AsNoTracking()
                    .Where(l => l.AchId == achId && l.SourceId == sourceId)
                    .Select(l => l.ArtifactChunkId)
                    .ToListAsync(cancellationToken))
                    .ToHashSet();

                var addedThisSource = 0;
                foreach (var c in candidates)
                {
                    if (verdicts.TryGetValue(c.ChunkId, out var verdict) && verdict.Related && !existingIds.Contains(c.ChunkId))
                    {
                        Db.Set<CORAchToArtifactChunk>().Add(new CORAchToArtifactChunk
                        {
                            AchId = achId,
                            ArtifactChunkId = c.ChunkId,
                            SourceId = sourceId,
                            ArtifactId = c.ArtifactId,
                            Reason = verdict.Reason,
                            MatchScore = verdict.Confidence ?? c.Score,
                            LinkType = "Auto",
                            Confirmed = false,
                            GeneratedBy = "WorkerAI"
                        });
                        addedThisSource++;
                    }
                }

                if (addedThisSource > 0)
                    await Db.SaveChangesAsync(cancellationToken);

                overallLinked += addedThisSource;
                await ReportAsync(progressHandler, "info", $"Source {sourceId}: linked {addedThisSource} chunk(s).");
            }

            await ReportAsync(progressHandler, "info", $"Analysis complete: {overallLinked} chunk link(s) across {scope.Count} source(s).");

            // Return the materialized link list.
            return await GetAchArtifactsAsync(achId, cancellationToken);
        }

        /// <summary>
        /// Resolves the achievement's analysis scope: the requested sources (each linked to the
        /// achievement first when not yet linked) or, when none are requested, the sources already
        /// linked to it. Only accepted sources are returned.
        /// </summary>
        private async Task<List<int>> ResolveScopeAsync(
            int achId, int[]? sourceIds, IProgressHandler? progressHandler, CancellationToken cancellationToken)
        {
            var existingSourceIds = (await Db.Set<SOUSourceToAch>()
                    .AsNoTracking()
                    .Where(l => l.AchId == achId)
                    .Select(l => l.SourceId)
                    .ToListAsync(cancellationToken))
                .ToHashSet();

            IEnumerable<int> requested;
            if (sourceIds is { Length: > 0 })
            {
                requested = sourceIds.Distinct();
                foreach (var sid in requested)
                {
                    if (!existingSourceIds.Contains(sid))
                    {
                        await CreateSourceLinkAsync(achId, sid, cancellationToken);
                        await ReportAsync(progressHandler, "info", $"Linked source {sid} to achievement {achId}.");
                    }
                }
            }
            else
            {
                requested = existingSourceIds;
            }

            var requestedList = requested.ToList();
            if (requestedList.Count == 0)
                return new List<int>();

            var acceptedStatusId = await GetAcceptedStatusIdAsync(cancellationToken);
            if (acceptedStatusId == 0)
                return new List<int>();

            return await Db.Set<SOUSource>()
                .AsNoTracking()
                .Where(s => requestedList.Contains(s.Id) && s.StatusId == acceptedStatusId)
                .Select(s => s.Id)
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Creates the achievement ↔ source link (the SOUSourceToAch row) for a requested source.
        /// </summary>
        private async Task CreateSourceLinkAsync(int achId, int sourceId, CancellationToken cancellationToken)
        {
            if (!await Db.Set<SOUSource>().AsNoTracking().AnyAsync(s => s.Id == sourceId, cancellationToken))
                throw new InvalidOperationException($"Source {sourceId} not found.");

            Db.Set<SOUSourceToAch>().Add(new SOUSourceToAch
            {
                AchId = achId,
                SourceId = sourceId,
                LinkType = "Explicit",
                Notes = "Selected for achievement artifact analysis."
            });
            await Db.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Id of the "Accepted" source status (REFStatus internal ref "33"), or 0 when not seeded.
        /// </summary>
        private Task<int> GetAcceptedStatusIdAsync(CancellationToken cancellationToken)
        {
            return Db.Set<REFStatus>()
                .AsNoTracking()
                .Where(s => s.InternalRef == "33")
                .Select(s => s.Id)
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Asks the Worker AI model which of the candidate chunks genuinely relate to the achievement,
        /// in batches, returning verdicts keyed by chunk id. The model is the relationship
        /// discriminator, so no local cosine threshold gates it beyond the broad floor.
        /// </summary>
        private async Task<Dictionary<int, JudgeVerdict>> JudgeCandidatesAsync(
            string achTitle, string profile, List<ChunkCandidate> candidates,
            IProgressHandler? progressHandler, CancellationToken cancellationToken)
        {
            var verdicts = new Dictionary<int, JudgeVerdict>();
            var total = candidates.Count;

            for (var offset = 0; offset < candidates.Count; offset += JudgeBatchSize)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var batch = candidates.Skip(offset).Take(JudgeBatchSize).ToList();
                var prompt = BuildJudgePrompt(achTitle, profile, batch.Select(c => c.Text).ToList(), "passage", JudgeSnippetMaxChars);
                var raw = await _workerAI.GenerateCompletionAsync(prompt, JudgeMaxTokens, cancellationToken);

                foreach (var token in TryParseJsonArray(raw) ?? new JArray())
                {
                    if (token is not JObject obj) continue;
                    var index = obj["index"]?.Value<int?>();
                    if (index == null || index < 0 || index >= batch.Count) continue;
                    if (obj["related"]?.Value<bool?>() != true) continue;

                    var candidate = batch[index.Value];
                    verdicts[candidate.ChunkId] = new JudgeVerdict
                    {
                        Related = true,
                        Reason = obj["reason"]?.Value<string?>(),
                        Confidence = obj["confidence"]?.Value<double?>()
                    };
                }

                var progressed = Math.Min(offset + batch.Count, total);
                await ReportAsync(progressHandler, "progress", $"{verdicts.Count} of {total} chunks judged relevant",
                    new { current = progressed, total, linked = verdicts.Count });
            }

            return verdicts;
        }

        /// <summary>
        /// Cosine similarity between the achievement profile query embedding and the chunk's
        /// stored embedding. A chunk whose embedding has not been generated scores 0 and simply
        /// does not appear as a candidate.
        /// </summary>
        private static double ComputeScore(SOUArtifactChunk chunk, float[] queryEmbedding)
        {
            var embedding = chunk.GetEmbedding();
            if (embedding != null && queryEmbedding != null && queryEmbedding.Length == embedding.Length)
                return CosineSimilarity(queryEmbedding, embedding);

            return 0.0;
        }

        /// <summary>
        /// Chunk fields the link view reads. A projection rather than the full entity, so the
        /// query never materializes the chunk embedding.
        /// </summary>
        private sealed record ChunkLite(
            int Id,
            string Text,
            int ChunkIndex,
            int StartChar,
            int ArtifactTextId);

        /// <summary>One chunk entering the model judge: its id, artifact, text, and similarity score.</summary>
        private sealed record ChunkCandidate(int ChunkId, int ArtifactId, string Text, double Score);

        /// <summary>Model verdict for one judged candidate.</summary>
        private sealed class JudgeVerdict
        {
            public bool Related { get; init; }
            public string? Reason { get; init; }
            public double? Confidence { get; init; }
        }

        #endregion
    }
}
