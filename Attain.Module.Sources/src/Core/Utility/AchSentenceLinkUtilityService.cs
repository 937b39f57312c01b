/*
 * Links an achievement to sentences of its accepted sources and reads those links back.
 * AnalyzeAchSentencesAsync builds a text profile of the achievement and embeds it. For each source
 * it keeps the sentences whose stored embedding scores at least 0.1 by cosine similarity, then
 * sends them in batches of 25 to the Worker AI model, whose JSON reply decides which sentences
 * become unconfirmed "Auto" links. SetSentenceLinksAsync replaces one artifact's links from
 * user-chosen states. Both write paths end by returning GetAchSentencesAsync, which groups the
 * stored links by source and artifact. The profile, prompt, reply-parsing, similarity and
 * reporting helpers are internal static, so a peer service can call them without an instance.
 */
using System.Text;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.AI.Contract.Services;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Converters.E2M;
using Attain.Module.Sources.Storage;
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Sources.Core.Utility
{
    /// <summary>
    /// Agentic relationship discovery between an achievement and accepted sources: narrow candidate
    /// sentences by embedding similarity, then let the Worker AI model judge genuine relevance and
    /// give the reason for each link. Also supports querying which sentences are linked, manual
    /// linking, and rendering per-artifact sentence content with link state. Holds the helpers
    /// (achievement profile, judge prompt, JSON reply parsing, cosine similarity, progress reports)
    /// that its chunk-level peer AchArtifactLinkUtilityService shares.
    /// </summary>
    [ServiceExport(typeof(IAchSentenceLinkUtilityService), typeof(ISourcesCoreUtilityService))]
    [ServiceFilter]
    public class AchSentenceLinkUtilityService : SourcesCoreUtilityService, IAchSentenceLinkUtilityService
    {
        private readonly ISourceManagementUtilityService _sourceManagement;
        private readonly IWorkerAIService _workerAI;

        // Pipeline constants: the broad retrieval floor, in-model judge batch size, and per-sentence
        // snippet cap.
        private const double SimilarityFloor = 0.1;
        private const int JudgeBatchSize = 25;
        private const int JudgeSnippetMaxChars = 600;

        // Output ceiling for each judge call.
        private const int JudgeMaxTokens = 1500;

        public AchSentenceLinkUtilityService(
            SourcesCoreDependencies coreDependencies,
            ISourceManagementUtilityService sourceManagement,
            IWorkerAIService workerAI)
            : base(coreDependencies)
        {
            _sourceManagement = sourceManagement;
            _workerAI = workerAI;
        }

        #region Queries

        /// <summary>
        /// Returns the achievement's sentence links grouped by source, then artifact, with
        /// sentences ordered by paragraph and then sentence number. LinkedSources is filled before
        /// the early return, so an achievement with linked sources but no sentence links still
        /// lists each source with a count of 0. Text, titles, names and page markers are fetched in
        /// bulk by id sets, one query per table, rather than one query per link.
        /// </summary>
        [LogBefore("get sentence links for achievement #{achId}")]
        public async Task<AchSentencesResultModel> GetAchSentencesAsync(int achId, CancellationToken cancellationToken = default)
        {
            if (achId <= 0)
                throw new ArgumentException("Achievement ID must be greater than zero.", nameof(achId));

            // Read without tracking because these rows are only mapped into models here and never
            // saved.
            var links = await Db.Set<CORAchToArtifactSentence>()
                .AsNoTracking()
                .Where(l => l.AchId == achId)
                .ToListAsync(cancellationToken);

            var result = new AchSentencesResultModel { AchId = achId, HasLinks = links.Count > 0 };

            // Linked sources always appear, whether or not any sentence was linked, so a source's
            // 0-sentence outcome reads as intentional.
            result.LinkedSources = await BuildLinkedSourcesAsync(achId, links, cancellationToken);
            if (links.Count == 0)
                return result;

            var sentenceIds = links.Select(l => l.ArtifactSentenceId).Distinct().ToList();

            // Only the fields needed downstream are projected, so the sentence embeddings are never
            // loaded.
            var sentenceById = (await Db.Set<SOUArtifactSentence>()
                    .AsNoTracking()
                    .Where(s => sentenceIds.Contains(s.Id))
                    .Select(s => new SentenceLite(
                        s.Id, s.Text, s.ParagraphNumber, s.SentenceNumber, s.StartChar, s.ArtifactTextId))
                    .ToListAsync(cancellationToken))
                .ToDictionary(s => s.Id);

            var artifactTextIds = sentenceById.Values.Select(s => s.ArtifactTextId).Distinct().ToList();
            // Page markers are parsed once per artifact text from its full ExtractedText. Each
            // link's page is later resolved from its sentence's StartChar without parsing again,
            // and a sentence whose text row is absent gets no page.
            var pageMarkers = (await Db.Set<SOUArtifactText>()
                    .AsNoTracking()
                    .Where(t => artifactTextIds.Contains(t.Id))
                    .Select(t => new { t.Id, t.ExtractedText })
                    .ToListAsync(cancellationToken))
                .ToDictionary(t => t.Id, t => PageMarkerHelper.Parse(t.ExtractedText));

            var sourceIds = links.Select(l => l.SourceId).Distinct().ToList();
            var artifactIds = links.Select(l => l.ArtifactId).Distinct().ToList();
            // Titles and artifact names come back as id-to-value dictionaries, so a source or
            // artifact absent from its table yields a null title or name through GetValueOrDefault
            // instead of an error.
            var sourceTitles = await Db.Set<SOUSource>()
                .AsNoTracking()
                .Where(s => sourceIds.Contains(s.Id))
                .ToDictionaryAsync(s => s.Id, s => s.Title, cancellationToken);
            var artifactNames = await Db.Set<SOUArtifact>()
                .AsNoTracking()
                .Where(a => artifactIds.Contains(a.Id))
                .ToDictionaryAsync(a => a.Id, a => a.OriginalUri, cancellationToken);

            // Example: links on sentences 3 and 1 of artifact 9 in source 5 give one source group
            // holding one artifact group, whose Sentences are sorted by their ParagraphNumber and
            // SentenceNumber rather than by link order.
            result.Sources = links
                .GroupBy(l => l.SourceId)
                .Select(sourceGroup => new AchSentenceSourceGroupModel
                {
                    SourceId = sourceGroup.Key,
                    SourceTitle = sourceTitles.GetValueOrDefault(sourceGroup.Key),
                    Artifacts = sourceGroup
                        .GroupBy(l => l.ArtifactId)
                        .Select(artifactGroup => new AchSentenceGroupModel
                        {
                            ArtifactId = artifactGroup.Key,
                            ArtifactName = artifactNames.GetValueOrDefault(artifactGroup.Key),
                            Sentences = artifactGroup
                                .Select(l => BuildLinkModel(l, sentenceById, pageMarkers))
                                .OrderBy(m => m.ParagraphNumber)
                                .ThenBy(m => m.SentenceNumber)
                                .ToList()
                        })
                        .ToList()
                })
                .ToList();

            return result;
        }

        /// <summary>
        /// Lists every source linked to the achievement, each annotated with whether it is accepted
        /// and its current linked-sentence count (0 when none yet).
        /// </summary>
        private async Task<List<AchLinkedSourceModel>> BuildLinkedSourcesAsync(
            int achId, List<CORAchToArtifactSentence> sentenceLinks, CancellationToken cancellationToken)
        {
            // Counts are taken from the already-loaded sentence links, so no extra query is
            // needed; a source with no entry reads as 0 through GetValueOrDefault below.
            var sentenceCountBySource = sentenceLinks
                .GroupBy(l => l.SourceId)
                .ToDictionary(g => g.Key, g => g.Count());

            // The accepted status is found by its InternalRef. When no such row exists,
            // FirstOrDefaultAsync yields 0 and the Accepted test below is false for every source.
            var acceptedStatusId = await Db.Set<REFStatus>()
                .AsNoTracking()
                .Where(s => s.InternalRef == "33")
                .Select(s => s.Id)
                .FirstOrDefaultAsync(cancellationToken);

            // Starts from the achievement-to-source link table, not from the sentence links, so
            // every linked source is listed; the inner join drops any link whose source row no
            // longer exists.
            var linked = await Db.Set<SOUSourceToAch>()
                .AsNoTracking()
                .Where(l => l.AchId == achId)
                .Join(Db.Set<SOUSource>().AsNoTracking(),
                    l => l.SourceId,
                    s => s.Id,
                    (l, s) => new { s.Id, s.Title, s.StatusId })
                .ToListAsync(cancellationToken);

            // Accepted also requires a non-zero status id, so a source with StatusId 0 cannot
            // match a missing status. Sorting by title keeps the order stable between calls.
            return linked
                .Select(s => new AchLinkedSourceModel
                {
                    SourceId = s.Id,
                    SourceTitle = s.Title,
                    Accepted = acceptedStatusId != 0 && s.StatusId == acceptedStatusId,
                    SentenceCount = sentenceCountBySource.GetValueOrDefault(s.Id)
                })
                .OrderBy(s => s.SourceTitle)
                .ToList();
        }

        #endregion

        #region Analysis

        /// <summary>
        /// Runs the pipeline one source at a time and saves each source's new links before moving
        /// on, so cancelling mid-run keeps the results of finished sources. It throws when the
        /// achievement does not exist. When no accepted source is in scope, it only warns and
        /// returns the current links. The profile is embedded once and reused for every source.
        /// </summary>
        [LogBefore("analyze achievement #{achId} against sources (sentences)")]
        public async Task<AchSentencesResultModel> AnalyzeAchSentencesAsync(
            int achId, int[]? sourceIds, IProgressHandler? progressHandler = null, CancellationToken cancellationToken = default)
        {
            if (achId <= 0)
                throw new ArgumentException("Achievement ID must be greater than zero.", nameof(achId));

            // The same profile text is both the embedding query and the judge's context, so
            // changing its format shifts similarity scores and the prompt together.
            var (achTitle, profile) = await BuildAchievementProfileAsync(Db, achId, cancellationToken)
                ?? throw new InvalidOperationException($"Achievement {achId} not found.");

            // ResolveScopeAsync may create achievement-to-source links as a side effect before it
            // filters by status.
            var scope = await ResolveScopeAsync(achId, sourceIds, progressHandler, cancellationToken);
            if (scope.Count == 0)
            {
                await ReportAsync(progressHandler, "warn", $"No accepted sources in scope for achievement {achId}; nothing to analyze.");
                return await GetAchSentencesAsync(achId, cancellationToken);
            }

            // The query embedding must match the stored sentence embeddings in length.
            // ComputeScore returns 0 on any mismatch, which would leave no candidate above the
            // floor.
            var queryEmbedding = await _workerAI.GenerateEmbeddingAsync(profile);

            var overallLinked = 0;
            foreach (var sourceId in scope)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // IndexOf gives the position shown to the user; for example, the third of five
                // sources reports "(3/5)". Scope ids come from one query over SOUSource, so each
                // id appears once.
                await ReportAsync(progressHandler, "info", $"Analyzing source {sourceId} ({scope.IndexOf(sourceId) + 1}/{scope.Count})...");

                // Maps each extracted text of the source to its artifact, because sentences belong
                // to texts while links also record the artifact id.
                var artifactByText = await Db.Set<SOUArtifactText>()
                    .AsNoTracking()
                    .Where(t => t.Artifact!.SourceId == sourceId)
                    .Select(t => new { t.Id, t.ArtifactId })
                    .ToListAsync(cancellationToken);

                // This skip happens before the clean-up of prior auto links, so a source without
                // extracted text keeps whatever links it already had.
                if (artifactByText.Count == 0)
                {
                    await ReportAsync(progressHandler, "info", $"Source {sourceId} has no extracted text; skipping (link retained).");
                    continue;
                }

                var artifactTextIds = artifactByText.Select(x => x.Id).ToList();
                // Every loaded sentence has an ArtifactTextId from this same id list, so the
                // GetValueOrDefault lookup below always finds a real artifact id.
                var artifactByTextMap = artifactByText.ToDictionary(x => x.Id, x => x.ArtifactId);

                // Load every sentence for the source, score by cosine similarity to the achievement
                // profile, keep those above the broad floor.
                var sentences = await Db.Set<SOUArtifactSentence>()
                    .AsNoTracking()
                    .Where(s => artifactTextIds.Contains(s.ArtifactTextId))
                    .ToListAsync(cancellationToken);

                // Every sentence of the source is loaded with its embedding and scored in memory.
                // Example: scores 0.42, 0.08 and 0.15 keep 0.42 then 0.15 in that order, and the
                // 0.08 sentence never reaches the judge. Sorting by score puts the closest
                // sentences in the first batch.
                var candidates = sentences
                    .Select(s => new SentenceCandidate(s.Id, artifactByTextMap.GetValueOrDefault(s.ArtifactTextId), s.Text, ComputeScore(s, queryEmbedding)))
                    .Where(c => c.Score >= SimilarityFloor)
                    .OrderByDescending(c => c.Score)
                    .ToList();

                // Re-score pass: clear prior unconfirmed auto links for this achievement + source only.
                var priorAutoLinks = await Db.Set<CORAchToArtifactSentence>()
                    .Where(l => l.AchId == achId && l.SourceId == sourceId
                        && l.LinkType == "Auto" && !l.Confirmed)
                    .ToListAsync(cancellationToken);
                // Only unconfirmed "Auto" links are removed, so manual and user-confirmed links
                // survive re-analysis. The delete is saved before the candidate check and before
                // judging. A source whose sentences now all fall below the floor therefore ends
                // with no auto links, and the old auto links are already gone if the judge step
                // throws.
                if (priorAutoLinks.Count > 0)
                {
                    Db.Set<CORAchToArtifactSentence>().RemoveRange(priorAutoLinks);
                    await Db.SaveChangesAsync(cancellationToken);
                }

                if (candidates.Count == 0)
                {
                    await ReportAsync(progressHandler, "info", $"Source {sourceId}: no sentences above the similarity floor.");
                    continue;
                }

                // In-model judge: the Worker AI model decides which candidates genuinely relate and
                // writes the reason for each.
                await ReportAsync(progressHandler, "info", $"Source {sourceId}: judging {candidates.Count} candidate sentence(s)...");
                // Verdicts hold only the candidates the model marked as related; a candidate
                // missing from the dictionary is treated as unrelated.
                var verdicts = await JudgeCandidatesAsync(achTitle, profile, candidates, progressHandler, cancellationToken);

                // Read after the clean-up, so the set holds only surviving manual or confirmed
                // links. Candidates already linked that way are not added again, which keeps one
                // link per achievement and sentence.
                var existingIds = (await Db.Set<CORAchToArtifactSentence>()
                    .AsNoTracking()
                    .Where(l => l.AchId == achId && l.SourceId == sourceId)
                    .Select(l => l.ArtifactSentenceId)
                    .ToListAsync(cancellationToken))
                    .ToHashSet();

                var addedThisSource = 0;
                foreach (var c in candidates)
                {
                    // MatchScore prefers the model's confidence and falls back to the similarity
                    // score. A verdict with confidence 0.9 on a sentence with similarity 0.31
                    // stores 0.9; a verdict without confidence stores 0.31.
                    if (verdicts.TryGetValue(c.SentenceId, out var verdict) && verdict.Related && !existingIds.Contains(c.SentenceId))
                    {
                        Db.Set<CORAchToArtifactSentence>().Add(new CORAchToArtifactSentence
                        {
                            AchId = achId,
                            ArtifactSentenceId = c.SentenceId,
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

                // One save per source sends all of that source's inserts together, and nothing is
                // written when the model linked none.
                if (addedThisSource > 0)
                    await Db.SaveChangesAsync(cancellationToken);

                overallLinked += addedThisSource;
                await ReportAsync(progressHandler, "info", $"Source {sourceId}: linked {addedThisSource} sentence(s).");
            }

            await ReportAsync(progressHandler, "info", $"Analysis complete: {overallLinked} sentence link(s) across {scope.Count} source(s).");

            // Return the materialized link list.
            return await GetAchSentencesAsync(achId, cancellationToken);
        }

        /// <summary>
        /// Resolves the achievement's analysis scope: the requested sources (each linked to the
        /// achievement first when not yet linked) or, when none are requested, the sources already
        /// linked to it. Only accepted sources are returned.
        /// </summary>
        private async Task<List<int>> ResolveScopeAsync(
            int achId, int[]? sourceIds, IProgressHandler? progressHandler, CancellationToken cancellationToken)
        {
            var existingLinks = await _sourceManagement.GetLinksByAchievementAsync(achId, cancellationToken);
            var existingSourceIds = existingLinks.Select(l => l.SourceId).ToHashSet();

            IEnumerable<int> requested;
            // A null array and an empty array both fall back to the sources already linked to the
            // achievement.
            if (sourceIds is { Length: > 0 })
            {
                // existingSourceIds is not updated inside the loop, so without Distinct a repeated
                // id such as [4, 4] would try to create the same link twice.
                requested = sourceIds.Distinct();
                foreach (var sid in requested)
                {
                    // Linking happens before the status check, so a requested source that is not
                    // accepted is still linked to the achievement but is then left out of the
                    // returned scope.
                    if (!existingSourceIds.Contains(sid))
                    {
                        await _sourceManagement.CreateSourceAchievementLinkAsync(new SourceRecordLinkModel
                        {
                            AchId = achId,
                            SourceId = sid,
                            LinkType = "Explicit",
                            Notes = "Selected for achievement sentence analysis."
                        }, cancellationToken);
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

            var acceptedStatusId = await Db.Set<REFStatus>()
                .AsNoTracking()
                .Where(s => s.InternalRef == "33")
                .Select(s => s.Id)
                .FirstOrDefaultAsync(cancellationToken);
            // With no accepted status row nothing can qualify, so the scope is empty and the
            // caller only warns and returns.
            if (acceptedStatusId == 0)
                return new List<int>();

            // No ordering is applied, so sources are processed in whatever order the query
            // returns, not in the order of sourceIds.
            return await Db.Set<SOUSource>()
                .AsNoTracking()
                .Where(s => requestedList.Contains(s.Id) && s.StatusId == acceptedStatusId)
                .Select(s => s.Id)
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Resolves the achievement's subject-matter text — title, description, owners, indicators,
        /// deliverables, and notes — used as the retrieval query and as judge context (the claims a
        /// source must support). Returns null when the achievement does not exist.
        /// </summary>
        internal static async Task<(string Title, string Profile)?> BuildAchievementProfileAsync(SourcesDbContext db, int achId, CancellationToken cancellationToken)
        {
            // Loads the achievement with its deliverables, indicators, notes and explicit owners
            // in one query. Each section is appended only when it has non-blank entries, so a bare
            // achievement yields just its "Title:" line. The fallback "Achievement {achId}"
            // applies only to the returned title; the profile line prints the raw title, which is
            // empty when null.
            var ach = await db.Set<CORAch>()
                .AsNoTracking()
                .Include(a => a.AchToDeliverable).ThenInclude(d => d.Deliverable)
                .Include(a => a.AchToIndicator).ThenInclude(ind => ind.Indicator)
                .Include(a => a.AchToNote).ThenInclude(n => n.Note)
                .Include(a => a.AchToIndExplicit).ThenInclude(x => x.Ind)
                .FirstOrDefaultAsync(a => a.Id == achId, cancellationToken);
            if (ach == null) return null;

            var profile = new System.Text.StringBuilder();
            profile.AppendLine($"Title: {ach.Title}");
            if (!string.IsNullOrWhiteSpace(ach.Description))
                profile.AppendLine($"Description: {ach.Description}");

            // Owners are deduplicated by formatted name, so two individuals who format to the same
            // name appear once, comma-separated on a single "Owners:" line.
            var owners = (ach.AchToIndExplicit ?? new List<CORAchToInd>())
                .Select(x => x.Ind)
                .Where(ind => ind != null)
                .Select(FormatIndividual)
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Distinct()
                .ToList();
            if (owners.Count > 0)
                profile.AppendLine($"Owners: {string.Join(", ", owners)}");

            var deliverables = (ach.AchToDeliverable ?? new List<CORAchToAchDeliverable>())
                .Select(d => d.Deliverable?.Description)
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .ToList();
            if (deliverables.Count > 0)
            {
                profile.AppendLine("Deliverables:");
                foreach (var d in deliverables) profile.AppendLine($"- {d}");
            }

            var indicators = (ach.AchToIndicator ?? new List<CORAchToAchIndicator>())
                .Select(ind => ind.Indicator?.Title)
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .ToList();
            if (indicators.Count > 0)
            {
                profile.AppendLine("Indicators:");
                foreach (var i in indicators) profile.AppendLine($"- {i}");
            }

            // A note titled "Budget" with description "Cap spending" becomes "Budget: Cap
            // spending". With only one part present no colon is added, and a note with both parts
            // blank is dropped.
            var notes = (ach.AchToNote ?? new List<CORAchToNote>())
                .Select(n => n.Note)
                .Where(n => n != null)
                .Select(n => string.Join(": ", new[] { n!.Title, n.Description }.Where(s => !string.IsNullOrWhiteSpace(s))))
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .ToList();
            if (notes.Count > 0)
            {
                profile.AppendLine("Notes:");
                foreach (var n in notes) profile.AppendLine($"- {n}");
            }

            // Trim removes the trailing newline left by the last AppendLine.
            return (ach.Title ?? $"Achievement {achId}", profile.ToString().Trim());
        }

        /// <summary>
        /// Prefers PreferredName; otherwise it joins the non-blank first and last names with one
        /// space. When both are blank it returns an empty string, which the owner list then filters
        /// out.
        /// </summary>
        internal static string FormatIndividual(CORInd? ind)
        {
            if (ind == null) return string.Empty;
            if (!string.IsNullOrWhiteSpace(ind.PreferredName)) return ind.PreferredName!;
            return string.Join(" ", new[] { ind.FirstName, ind.LastName }.Where(s => !string.IsNullOrWhiteSpace(s))).Trim();
        }

        /// <summary>
        /// Asks the Worker AI model which of the candidate sentences genuinely relate to the achievement,
        /// in batches, returning verdicts keyed by sentence id. The model is the relationship
        /// discriminator, so no local cosine threshold gates it beyond the broad floor.
        /// </summary>
        private async Task<Dictionary<int, JudgeVerdict>> JudgeCandidatesAsync(
            string achTitle, string profile, List<SentenceCandidate> candidates,
            IProgressHandler? progressHandler, CancellationToken cancellationToken)
        {
            var verdicts = new Dictionary<int, JudgeVerdict>();
            var total = candidates.Count;

            // Example with 60 candidates: batches start at offsets 0, 25 and 50 with sizes 25, 25
            // and 10. Progress then reports current values of 25, 50 and 60.
            for (var offset = 0; offset < candidates.Count; offset += JudgeBatchSize)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var batch = candidates.Skip(offset).Take(JudgeBatchSize).ToList();
                // Each batch gets a fresh prompt numbered from 0, so the indexes the model returns
                // are relative to this batch only.
                var prompt = BuildJudgePrompt(achTitle, profile, batch.Select(c => c.Text).ToList(), "sentence", JudgeSnippetMaxChars);
                var raw = await _workerAI.GenerateCompletionAsync(prompt, JudgeMaxTokens, cancellationToken);

                var parsed = TryParseJsonArray(raw);
                // An unparsable reply only warns. The batch's candidates get no verdict, and the
                // loop continues with the next batch.
                if (parsed == null)
                    await ReportAsync(progressHandler, "warn", $"Model reply for candidates {offset + 1}-{offset + batch.Count} could not be parsed as a JSON array; those candidates were not linked.");
                foreach (var token in parsed ?? new JArray())
                {
                    if (token is not JObject obj) continue;
                    // The index is mapped back through batch[index] to a sentence id; a missing or
                    // out-of-range index skips the entry.
                    var index = obj["index"]?.Value<int?>();
                    if (index == null || index < 0 || index >= batch.Count) continue;
                    // Only an explicit true passes; false, null or a missing "related" field skips
                    // the entry. If the model lists one index twice, the later entry overwrites
                    // the earlier verdict.
                    if (obj["related"]?.Value<bool?>() != true) continue;

                    var candidate = batch[index.Value];
                    verdicts[candidate.SentenceId] = new JudgeVerdict
                    {
                        Related = true,
                        Reason = obj["reason"]?.Value<string?>(),
                        Confidence = obj["confidence"]?.Value<double?>()
                    };
                }

                // current counts candidates sent so far, while linked is cumulative across
                // batches, so each report shows running totals for this source.
                var progressed = Math.Min(offset + batch.Count, total);
                await ReportAsync(progressHandler, "progress", $"{verdicts.Count} of {total} sentences judged relevant",
                    new { current = progressed, total, linked = verdicts.Count });
            }

            return verdicts;
        }

        /// <summary>
        /// The judge prompt over candidate texts of one unit ("sentence" here, "passage" for the
        /// chunks of AchArtifactLinkUtilityService), each cut to snippetMaxChars.
        /// </summary>
        internal static string BuildJudgePrompt(string achTitle, string profile, List<string> candidates, string unit, int snippetMaxChars)
        {
            // The prompt is built in three parts: instructions worded for the unit, the
            // achievement title and profile, and then the numbered candidates with the required
            // reply shape. The reply shape in the last lines must match what TryParseJsonArray and
            // the index, related, reason and confidence reads in JudgeCandidatesAsync expect.
            var sb = new StringBuilder();
            sb.AppendLine($"You determine which {unit}s from a source document substantively relate to a specific achievement (an organizational outcome or task).");
            sb.AppendLine($"A {unit} relates if it provides evidence, context, a target, a commitment, a constraint, or an explicit reference connected to the achievement — not merely a shared keyword.");
            sb.AppendLine($"Your goal is coverage: include every {unit} that genuinely contributes to understanding, defining, supporting, constraining, or explaining the achievement.");
            sb.AppendLine();
            sb.AppendLine($"ACHIEVEMENT: {achTitle}");
            sb.AppendLine("ACHIEVEMENT DETAILS:");
            sb.AppendLine(profile);
            sb.AppendLine();
            sb.AppendLine($"CANDIDATE {unit.ToUpperInvariant()}S:");
            // Each candidate is written as "[i] text" on one line, where i is its list position. A
            // 750-character sentence with a 600 limit keeps its first 600 characters, line breaks
            // become spaces so a candidate cannot spill onto the next line, and a null candidate
            // prints as empty.
            for (var i = 0; i < candidates.Count; i++)
            {
                var snippet = candidates[i] ?? string.Empty;
                if (snippet.Length > snippetMaxChars) snippet = snippet.Substring(0, snippetMaxChars);
                sb.AppendLine($"[{i}] {snippet.Replace("\r", " ").Replace("\n", " ")}");
            }
            sb.AppendLine();
            sb.AppendLine("Respond with ONLY a JSON array. For every candidate that relates, include an object:");
            sb.AppendLine("{ \"index\": <number>, \"related\": true, \"reason\": \"<one concise sentence on how it relates to the achievement>\", \"confidence\": <0..1> }");
            sb.AppendLine($"Omit {unit}s that do not relate. If none relate, return [].");
            return sb.ToString();
        }

        /// <summary>
        /// Returns null for a blank reply or for text with no parsable array; callers treat null as
        /// no verdicts. If direct parsing fails, the span from the first '[' to the last ']' is
        /// tried, so a reply like "Here you go: [ ... ]." still parses.
        /// </summary>
        internal static JArray? TryParseJsonArray(string? raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            var text = raw.Trim();
            // A reply fenced as ```json ... ``` loses its opening line and its closing fence
            // before parsing. A fence with no newline is left as it is and falls through to the
            // bracket search.
            if (text.StartsWith("```", StringComparison.Ordinal))
            {
                var firstNewline = text.IndexOf('\n');
                if (firstNewline > 0) text = text.Substring(firstNewline + 1);
                if (text.EndsWith("```", StringComparison.Ordinal)) text = text.Substring(0, text.Length - 3).TrimEnd();
            }
            try
            {
                return JArray.Parse(text);
            }
            catch (JsonReaderException)
            {
                var start = text.IndexOf('[');
                var end = text.LastIndexOf(']');
                if (start >= 0 && end > start)
                {
                    try { return JArray.Parse(text.Substring(start, end - start + 1)); } catch (JsonReaderException) { return null; }
                }
                return null;
            }
        }

        /// <summary>
        /// Cosine similarity between the achievement profile query embedding and the sentence's
        /// stored embedding. No substitute/random distances — a sentence whose embedding has not
        /// been generated scores 0 and simply does not appear as a candidate.
        /// </summary>
        private static double ComputeScore(SOUArtifactSentence sentence, float[] queryEmbedding)
        {
            var embedding = sentence.GetEmbedding();
            // An embedding that is absent or of a different dimension scores 0, below the 0.1
            // floor, so that sentence is never judged.
            if (embedding != null && queryEmbedding.Length == embedding.Length)
                return CosineSimilarity(queryEmbedding, embedding);

            return 0.0;
        }

        internal static double CosineSimilarity(float[] a, float[] b)
        {
            if (a == null || b == null || a.Length != b.Length) return 0.0;

            // Each product is computed in float and accumulated in double. Example: a = [1, 0] and
            // b = [1, 1] give dot 1, magA 1 and magB 2, so the result is 1 / (1 × 1.414) ≈ 0.707.
            // A zero vector makes the denominator 0 and returns 0 instead of NaN.
            double dotProduct = 0, magA = 0, magB = 0;
            for (int i = 0; i < a.Length; i++)
            {
                dotProduct += a[i] * b[i];
                magA += a[i] * a[i];
                magB += b[i] * b[i];
            }

            var denom = Math.Sqrt(magA) * Math.Sqrt(magB);
            return denom == 0 ? 0.0 : dotProduct / denom;
        }

        private AchSentenceLinkModel BuildLinkModel(
            CORAchToArtifactSentence link,
            Dictionary<int, SentenceLite> sentenceById,
            Dictionary<int, List<PageMarker>> pageMarkers)
        {
            // Starts from the link's own fields via ToLinkModel, then adds sentence text and
            // position when the sentence was loaded. A link whose sentence is absent keeps what
            // ToLinkModel set and is sorted by those values in GetAchSentencesAsync.
            var model = link.ToLinkModel();

            if (sentenceById.TryGetValue(link.ArtifactSentenceId, out var s))
            {
                model.Text = s.Text;
                model.ParagraphNumber = s.ParagraphNumber;
                model.SentenceNumber = s.SentenceNumber;

                if (pageMarkers.TryGetValue(s.ArtifactTextId, out var markers))
                    model.Page = PageMarkerHelper.ResolvePage(markers, s.StartChar);
            }

            return model;
        }

        /// <summary>
        /// Sentence fields the link view reads. A projection rather than the full entity, so the
        /// query never materializes the sentence embedding.
        /// </summary>
        private sealed record SentenceLite(
            int Id,
            string Text,
            int ParagraphNumber,
            int SentenceNumber,
            int StartChar,
            int ArtifactTextId);

        /// <summary>One sentence entering the model judge: its id, artifact, text, and similarity score.</summary>
        private sealed record SentenceCandidate(int SentenceId, int ArtifactId, string Text, double Score);

        /// <summary>Model verdict for one judged candidate.</summary>
        private sealed class JudgeVerdict
        {
            public bool Related { get; init; }
            public string? Reason { get; init; }
            public double? Confidence { get; init; }
        }

        #endregion

        #region Management

        /// <summary>
        /// Returns every sentence of one artifact, each flagged with this achievement's link type
        /// and confirmation when linked. It throws for non-positive ids and for a missing artifact;
        /// a missing source only gives a null SourceTitle.
        /// </summary>
        [LogBefore("get artifact #{artifactId} sentence content for achievement #{achId}")]
        public async Task<ArtifactSentenceContentModel> GetArtifactSentencesContentAsync(int achId, int artifactId, CancellationToken cancellationToken = default)
        {
            if (achId <= 0)
                throw new ArgumentException("Achievement ID must be greater than zero.", nameof(achId));
            if (artifactId <= 0)
                throw new ArgumentException("Artifact ID must be greater than zero.", nameof(artifactId));

            var artifact = await Db.Set<SOUArtifact>()
                .AsNoTracking()
                .Where(a => a.Id == artifactId)
                .Select(a => new { a.Id, a.SourceId, a.OriginalUri })
                .FirstOrDefaultAsync(cancellationToken)
                ?? throw new InvalidOperationException($"Artifact {artifactId} not found.");

            var sourceTitle = await Db.Set<SOUSource>()
                .AsNoTracking()
                .Where(s => s.Id == artifact.SourceId)
                .Select(s => s.Title)
                .FirstOrDefaultAsync(cancellationToken);

            var artifactTextIds = await Db.Set<SOUArtifactText>()
                .AsNoTracking()
                .Where(t => t.ArtifactId == artifactId)
                .Select(t => t.Id)
                .ToListAsync(cancellationToken);

            // Ordered in the database by text, paragraph and sentence, so the list reads in
            // document order even when the artifact has several extracted texts.
            var sentences = await Db.Set<SOUArtifactSentence>()
                .AsNoTracking()
                .Where(s => artifactTextIds.Contains(s.ArtifactTextId))
                .OrderBy(s => s.ArtifactTextId)
                .ThenBy(s => s.ParagraphNumber)
                .ThenBy(s => s.SentenceNumber)
                .Select(s => new { s.Id, s.ParagraphNumber, s.SentenceNumber, s.Text })
                .ToListAsync(cancellationToken);

            var links = await Db.Set<CORAchToArtifactSentence>()
                .AsNoTracking()
                .Where(l => l.AchId == achId && l.ArtifactId == artifactId)
                .Select(l => new { l.ArtifactSentenceId, l.LinkType, l.Confirmed })
                .ToListAsync(cancellationToken);
            // ToDictionary relies on at most one link per achievement and sentence; a second row
            // for the same sentence would make it throw.
            var linkBySentence = links.ToDictionary(l => l.ArtifactSentenceId);

            return new ArtifactSentenceContentModel
            {
                AchId = achId,
                ArtifactId = artifactId,
                SourceId = artifact.SourceId,
                ArtifactName = artifact.OriginalUri,
                SourceTitle = sourceTitle,
                Sentences = sentences.Select(s =>
                {
                    // An unlinked sentence leaves link null, which gives Linked false, no LinkType
                    // and Confirmed false.
                    linkBySentence.TryGetValue(s.Id, out var link);
                    return new ArtifactSentenceContentItemModel
                    {
                        ArtifactSentenceId = s.Id,
                        ParagraphNumber = s.ParagraphNumber,
                        SentenceNumber = s.SentenceNumber,
                        Text = s.Text,
                        Linked = link != null,
                        LinkType = link?.LinkType,
                        Confirmed = link?.Confirmed ?? false
                    };
                }).ToList()
            };
        }

        /// <summary>
        /// The submitted array is the complete desired state for this artifact's sentences. Mapped
        /// states create or update links, and every existing link on the artifact's sentences that
        /// is not in the map is deleted, whatever its type. Example: a payload of [{7,
        /// "confirmed"}] over existing links on sentences 7 and 8 updates 7 to Auto and confirmed,
        /// and deletes 8. A null or empty payload removes every link on the artifact.
        /// </summary>
        [LogBefore("set sentence links for achievement #{achId}")]
        public async Task<AchSentencesResultModel> SetSentenceLinksAsync(int achId, int artifactId, SentenceLinkStateModel[] sentences, CancellationToken cancellationToken = default)
        {
            if (achId <= 0)
                throw new ArgumentException("Achievement ID must be greater than zero.", nameof(achId));
            if (artifactId <= 0)
                throw new ArgumentException("Artifact ID must be greater than zero.", nameof(artifactId));

            var artifact = await Db.Set<SOUArtifact>()
                .AsNoTracking()
                .Where(a => a.Id == artifactId)
                .Select(a => new { a.Id, a.SourceId })
                .FirstOrDefaultAsync(cancellationToken)
                ?? throw new InvalidOperationException($"Artifact {artifactId} not found.");

            var artifactTextIds = await Db.Set<SOUArtifactText>()
                .AsNoTracking()
                .Where(t => t.ArtifactId == artifactId)
                .Select(t => t.Id)
                .ToListAsync(cancellationToken);

            // These ids bound both the payload and the existing-link query, so links on other
            // artifacts' sentences are never touched.
            var validSentenceIds = (await Db.Set<SOUArtifactSentence>()
                .AsNoTracking()
                .Where(s => artifactTextIds.Contains(s.ArtifactTextId))
                .Select(s => s.Id)
                .ToListAsync(cancellationToken))
                .ToHashSet();

            // Map each submitted state onto the link columns; anything off-vocabulary and any sentence
            // outside the artifact is skipped (idempotent: re-applying the same payload is a no-op).
            var desired = new Dictionary<int, (string LinkType, bool Confirmed)>();
            foreach (var item in sentences ?? Array.Empty<SentenceLinkStateModel>())
            {
                if (!validSentenceIds.Contains(item.ArtifactSentenceId))
                    continue;

                (string LinkType, bool Confirmed)? resolved = (item.State ?? string.Empty).Trim().ToLowerInvariant() switch
                {
                    "manual" => ("Manual", false),
                    "agentic" => ("Auto", false),
                    "confirmed" => ("Auto", true),
                    _ => null
                };
                // "manual" maps to Manual and unconfirmed, "agentic" to Auto and unconfirmed, and
                // "confirmed" to Auto and confirmed. Matching ignores case and surrounding spaces,
                // so " Confirmed " counts. Any other value leaves the sentence out of desired, and
                // an existing link on it is then removed below. When a sentence appears twice, the
                // later entry wins.
                if (resolved.HasValue)
                    desired[item.ArtifactSentenceId] = resolved.Value;
            }

            var existingLinks = await Db.Set<CORAchToArtifactSentence>()
                .Where(l => l.AchId == achId && validSentenceIds.Contains(l.ArtifactSentenceId))
                .ToListAsync(cancellationToken);

            // Keyed by sentence id, relying on at most one link per achievement and sentence.
            var existingBySentence = existingLinks.ToDictionary(l => l.ArtifactSentenceId);

            // Sentences of this artifact that are no longer desired lose their link outright.
            var toRemove = existingLinks.Where(l => !desired.ContainsKey(l.ArtifactSentenceId)).ToList();
            if (toRemove.Count > 0)
                Db.Set<CORAchToArtifactSentence>().RemoveRange(toRemove);

            foreach (var (sentenceId, (linkType, confirmed)) in desired)
            {
                // Existing rows are updated in place and keep their Reason, MatchScore and
                // GeneratedBy; only new rows get the user reason text.
                if (existingBySentence.TryGetValue(sentenceId, out var existing))
                {
                    existing.LinkType = linkType;
                    existing.Confirmed = confirmed;
                    continue;
                }

                // Reason follows the resolved state: ("Manual", false) gives "Manually linked by
                // user.", ("Auto", true) gives "Confirmed by user.", and ("Auto", false) gives
                // "Linked by user.".
                Db.Set<CORAchToArtifactSentence>().Add(new CORAchToArtifactSentence
                {
                    AchId = achId,
                    ArtifactSentenceId = sentenceId,
                    SourceId = artifact.SourceId,
                    ArtifactId = artifactId,
                    Reason = linkType == "Manual" ? "Manually linked by user." : confirmed ? "Confirmed by user." : "Linked by user.",
                    MatchScore = null,
                    LinkType = linkType,
                    Confirmed = confirmed,
                    GeneratedBy = "User"
                });
            }

            // Removals, updates and inserts are all sent in this one SaveChangesAsync call.
            await Db.SaveChangesAsync(cancellationToken);

            // The artifact's source must be linked to the achievement; create the link if not
            // present (no-op when the link already exists).
            if (desired.Count > 0)
                await EnsureSourceLinkAsync(achId, artifact.SourceId, cancellationToken);

            return await GetAchSentencesAsync(achId, cancellationToken);
        }

        /// <summary>
        /// Creates the achievement ↔ source link when it does not already exist.
        /// </summary>
        private async Task EnsureSourceLinkAsync(int achId, int sourceId, CancellationToken cancellationToken)
        {
            // Looking up first keeps repeated manual edits on the same artifact from creating a
            // second achievement-to-source link.
            var existing = await _sourceManagement.GetLinksByAchievementAsync(achId, cancellationToken);
            if (existing.Any(l => l.SourceId == sourceId))
                return;

            await _sourceManagement.CreateSourceAchievementLinkAsync(new SourceRecordLinkModel
            {
                AchId = achId,
                SourceId = sourceId,
                LinkType = "Explicit",
                Notes = "Linked via manual sentence linking."
            }, cancellationToken);
        }

        #endregion

        /// <summary>
        /// A null handler makes reporting a no-op, so callers can pass an optional handler without
        /// checking it; this overload sends no data payload.
        /// </summary>
        internal static async Task ReportAsync(IProgressHandler? progressHandler, string level, string message)
        {
            if (progressHandler != null)
                await progressHandler.ReportProgressAsync(level, message, null);
        }

        /// <summary>
        /// Sends a structured payload with the message, such as the current, total and linked
        /// counters from batch judging.
        /// </summary>
        internal static async Task ReportAsync(IProgressHandler? progressHandler, string level, string message, object data)
        {
            if (progressHandler != null)
                await progressHandler.ReportProgressAsync(level, message, data);
        }
    }
}
