/*
 * Missing-coverage evaluation, a signal kept per source rather than per achievement. The run
 * method assembles a working set of sources and loads active achievements and their embeddings
 * once. It then picks the best text for each source, passes it to the core method, and saves after
 * each source. The core method extracts commitments (AI completion, then keyword fallback, then a
 * whole-text fallback when commitment cues appear) and checks them against the achievements. It
 * then creates, reactivates, updates or resolves the one signal linked to the source through
 * CORSignalToSource. The reference lookups and settings properties at the top serve these steps.
 */
using System.Diagnostics;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Module.AI.Contract.Services;
using Attain.Contract;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Contract.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Attain.Core.Utility
{
    public partial class SignalsUtilityService : UtilityService, ISignalsUtilityService
    {
        /// <summary>
        /// Gets the signal status ID by its InternalRef setting via Type_id in CORSignal.
        /// </summary>
        protected async Task<int> GetStatusIdByInternalRefAsync(string internalRef, CancellationToken cancellationToken = default)
        {
            var status = await Db.Set<REFStatus>().AsNoTracking()
                .FirstOrDefaultAsync(s => s.InternalRef == internalRef, cancellationToken);
            
            // A missing reference row throws. Inside the run method's per-source loop that
            // exception is caught and logged, so only the current source is skipped.
            if (status == null)
                throw new InvalidOperationException($"REFStatus not found: InternalRef={internalRef}");
            
            return status.Id;
        }

        /// <summary>
        /// Builds a user-friendly explanation for why a signal is being resolved.
        /// </summary>
        private static string BuildResolutionExplanation(string signalTypeRef, bool isEligibleForEvaluation)
        {
            // Two message families: the achievement is no longer eligible (closed or too recent),
            // or all issues are cleared. Unknown type refs fall back to generic wording.
            if (!isEligibleForEvaluation)
            {
                return signalTypeRef switch
                {
                    "outcome-risk" => "Achievement no longer meets the criteria for outcome risk (either closed or too recent).",
                    "ownership-and-accountability" => "Achievement no longer meets the criteria for ownership concerns (either closed or too recent).",
                    "dependency-fragility" => "Achievement no longer meets the criteria for dependency fragility (either closed or too recent).",
                    _ => "Achievement no longer meets the criteria for this signal (either closed or too recent).",
                };
            }

            return signalTypeRef switch
            {
                "outcome-risk" => "All outcome risk issues have been resolved. The achievement now has healthy connectivity and recent activity.",
                "ownership-and-accountability" => "All ownership and accountability issues have been resolved. The achievement now has clear ownership.",
                "dependency-fragility" => "All dependency fragility issues have been resolved. The achievement now has a resilient dependency structure.",
                _ => "All signal issues have been resolved."
            };
        }

        /// <summary>
        /// Gets the EvidenceType ID by its InternalRef setting via Type_id in SignalEvidence.
        /// </summary>
        protected async Task<int> GetEvidenceTypeIdByInternalRefAsync(string internalRef, CancellationToken cancellationToken = default)
        {
            var evidenceType = await Db.Set<REFEvidenceType>().AsNoTracking()
                .FirstOrDefaultAsync(t => t.InternalRef == internalRef, cancellationToken);
            
            // Same lookup-or-throw rule as the status lookup, applied to evidence types.
            if (evidenceType == null)
                throw new InvalidOperationException($"REFEvidenceType not found for evidence type InternalRef={internalRef}");
            
            return evidenceType.Id;
        }

        private static string ReadPromptTemplate(string resourceName)
        {
            // The resource name resolves as Resources.<name>.md in this assembly. Line endings are
            // normalised to \n so the template text is identical however the file's line endings
            // were stored.
            var content = EmbResourceReader.FromAssemblyOf<SignalsUtilityService>($"Resources.{resourceName}.md");
            return content.Replace("\r\n", "\n");
        }

        // ============================================================
        // Missing-Coverage Signal Logic
        // ============================================================

        /// <summary>
        /// Gets the semantic similarity threshold from settings.
        /// </summary>
        protected double SemanticSimilarityThreshold => Db.Set<REFSetting>().GetSetting<double>(x => x.SignalSemanticSimilarityThreshold);

        /// <summary>
        /// Gets the token budget for Missing Coverage evaluation from settings.
        /// </summary>
        protected int MissingCoverageTokenBudget
        {
            get
            {
                try
                {
                    // Read from REFSetting on every access. A null or non-positive value fails the
                    // lifted comparison and falls back to 50000, and so does any read error.
                    var value = Db.Set<REFSetting>().GetSetting<int?>(x => x.SignalMissingCoverageTokenBudget);
                    return value > 0 ? value.Value : 50000;
                }
                catch (Exception ex)
                {
                    Log.Warning($"Could not load SignalMissingCoverageTokenBudget: {ex.Message}");
                    return 50000;
                }
            }
        }

        /// <summary>
        /// Gets the max safe input tokens for AI extraction from settings.
        /// </summary>
        protected int MaxSafeInputTokens
        {
            get
            {
                try
                {
                    // Same fallback pattern, with 6000. The extraction method reads this property
                    // several times, and each read is a fresh settings query.
                    var value = Db.Set<REFSetting>().GetSetting<int?>(x => x.AiModuleSafeInputTokens);
                    return value > 0 ? value.Value : 6000;
                }
                catch (Exception ex)
                {
                    Log.Warning($"Could not load AiModuleSafeInputTokens: {ex.Message}");
                    return 6000;
                }
            }
        }

        /// <summary>
        /// Evaluates Missing Coverage signals for all eligible sources in the working set.
        /// This is a source-centric signal: violations represent commitments from sources
        /// that have no supporting active achievements.
        /// </summary>
        public async Task<int> EvaluateAllEligibleMissingCoverageSignalsAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Without the working-set service nothing can be assembled, so the run reports zero
            // sources.
            if (_workingSetAssemblyService == null)
            {
                Log.Warning("MissingCoverage: Working-set assembly service is not available. Skipping evaluation.");
                return 0;
            }

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // Run-wide notes, written as a single log line at the end; the core method keeps its
            // own buffer for each source.
            var logBuffer = new List<string>();

            // Assemble working set with full object model
            var workingSet = await _workingSetAssemblyService.AssembleWorkingSetAsync(
                tokenBudget: MissingCoverageTokenBudget,
                includeRecords: true,
                changedSince: null,
                cancellationToken: cancellationToken);

            // A null or empty source list returns 0 before any achievements or embeddings are
            // loaded.
            if (workingSet.Sources == null || workingSet.Sources.Count == 0)
            {
                Log.Info("MissingCoverage: No accepted sources in working set. Nothing to evaluate.");
                return 0;
            }

            // Load active achievements for comparison (once per evaluation run)
            var activeAchievements = LoadActiveAchievements();
            logBuffer.Add($"Active achievements loaded: {activeAchievements.Count}");

            // Precompute achievement embeddings for semantic similarity
            var achievementEmbeddings = await PrecomputeAchievementEmbeddingsAsync(activeAchievements, cancellationToken);
            logBuffer.Add($"Achievement embeddings computed: {achievementEmbeddings.Count}");

            // One timestamp for the whole run, so detection and resolution times match across all
            // sources.
            var now = DateTime.UtcNow;
            var sourcesEvaluated = 0;

            // Process each source independently
            foreach (var source in workingSet.Sources)
            {
                // This check sits outside the try. A cancellation thrown inside is caught and
                // logged like any other error, and the check at the start of the next iteration
                // then ends the loop.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // Select text with preference: DetailedSummary > ShortSummary > Description
                    var (sourceText, textSource) = SelectBestSourceText(source);

                    // SelectBestSourceText returns an empty string when no field has text. Such
                    // sources are skipped and do not count as evaluated.
                    if (string.IsNullOrWhiteSpace(sourceText))
                    {
                        logBuffer.Add($"Source {source.SourceId}: No text available, skipping.");
                        continue;
                    }

                    // Estimate tokens for logging
                    var estimatedTokens = sourceText.Length / 4;

                    // Evaluate this source independently
                    await EvaluateMissingCoverageSignalCoreAsync(
                        sourceId: source.SourceId,
                        sourceTitle: source.Title ?? $"Source {source.SourceId}",
                        sourceText: sourceText,
                        textSource: textSource,
                        acceptedAt: source.AcceptedAt,
                        authorityRank: source.AuthorityRank,
                        estimatedTokens: estimatedTokens,
                        activeAchievements: activeAchievements,
                        achievementEmbeddings: achievementEmbeddings.Count > 0 ? achievementEmbeddings : null,
                        now: now,
                        cancellationToken: cancellationToken);

                    // Save after each source to avoid huge batch
                    await Db.SaveChangesAsync(cancellationToken);
                    // Counted only after both the core call and its save succeed. A failing source
                    // is logged in the catch and the loop moves on.
                    sourcesEvaluated++;
                }
                catch (Exception ex)
                {
                    Log.Warning($"MissingCoverage: Error evaluating source {source.SourceId}: {ex.Message}");
                }
            }

            // Log truncation/excluded source information
            var totalRelevantSources = workingSet.Sources.Count + workingSet.ExcludedSourceCount;
            // totalRelevantSources adds the sources the working set excluded, so the warning shows
            // how many were left out when the token budget truncated the set.
            if (workingSet.IsTruncated)
            {
                logBuffer.Add($"WARNING: Working set was truncated. {sourcesEvaluated} of {totalRelevantSources} sources evaluated.");
            }

            stopwatch.Stop();
            Log.Info($"MissingCoverage: Evaluated {sourcesEvaluated} sources in {stopwatch.ElapsedMilliseconds}ms. {string.Join(" | ", logBuffer)}");
            return sourcesEvaluated;
        }

        /// <summary>
        /// Selects the best text from a source model with preference order: DetailedSummary > ShortSummary > Description.
        /// </summary>
        private static (string Text, string TextSource) SelectBestSourceText(WorkingSetSourceModel source)
        {
            // Whitespace-only fields are passed over. Example: a blank DetailedSummary with a
            // filled ShortSummary returns (ShortSummary, "ShortSummary").
            if (!string.IsNullOrWhiteSpace(source.DetailedSummary))
                return (source.DetailedSummary, "DetailedSummary");
            if (!string.IsNullOrWhiteSpace(source.ShortSummary))
                return (source.ShortSummary, "ShortSummary");
            if (!string.IsNullOrWhiteSpace(source.Description))
                return (source.Description, "Description");
            return (string.Empty, "None");
        }

        /// <summary>
        /// Core Missing-Coverage evaluation for a single source.
        /// Extracts commitments from the source, checks coverage against active achievements,
        /// and creates/updates/resolves a single source-level violation.
        /// </summary>
        internal async Task<EvaluationResult> EvaluateMissingCoverageSignalCoreAsync(
            int sourceId,
            string sourceTitle,
            string sourceText,
            string textSource,
            DateTime? acceptedAt,
            int authorityRank,
            int estimatedTokens,
            List<AchievementData> activeAchievements,
            Dictionary<int, float[]>? achievementEmbeddings,
            DateTime now,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var result = new EvaluationResult();
            var logBuffer = new List<string>();

            // Step 1: Source-sensitive commitment extraction
            var commitments = await ExtractCommitmentsFromSourceTextAsync(
                sourceId,
                sourceTitle,
                sourceText,
                textSource,
                acceptedAt,
                estimatedTokens,
                logBuffer,
                cancellationToken);

            // Step 2: If no commitments, resolve any existing signal and exit early
            if (commitments.Count == 0)
            {
                // SignalResolved is reported even when the source had no signal. The resolve
                // helper changes only an active or acknowledged signal.
                await ResolveExistingMissingCoverageSignalIfAnyAsync(sourceId, now, cancellationToken);
                result.SignalResolved = true;
                return result;
            }

            // Step 3: Evaluate coverage for all commitments
            var useSemanticMatching = achievementEmbeddings != null && achievementEmbeddings.Count > 0;
            // Semantic matching is used only when embeddings were supplied and are non-empty. The
            // run method passes null for an empty dictionary, so in that case the non-semantic
            // path is taken.
            var violations = await EvaluateCoverageViolationsAsync(
                commitments, activeAchievements, achievementEmbeddings, useSemanticMatching, sourceId, cancellationToken);

            result.ViolationCount = violations.Count;

            // Step 4: Create or update the source-level signal
            var missingCoverageTypeId = await GetSignalTypeIdByInternalRefAsync("missing-coverage", cancellationToken);
            // Each lookup throws if its REFStatus row is missing, which stops this source before
            // any signal is touched.
            var activeStatusId = await GetStatusIdByInternalRefAsync(SignalStatusActiveRef, cancellationToken);
            var resolvedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusResolvedRef, cancellationToken);
            var acknowledgedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusAcknowledgedRef, cancellationToken);

            // Find existing signal for this source
            var existingSignal = await Db.Set<CORSignalToSource>()
                .Include(x => x.Signal)
                .ThenInclude(s => s.Evidence)
                .ThenInclude(e => e.Type)
                .Where(x => x.Signal != null && x.Signal.TypeId == missingCoverageTypeId && x.SourceId == sourceId)
                .Select(s => s.Signal)
                .FirstOrDefaultAsync(cancellationToken);

            if (existingSignal != null)
            {
                // Evidence and its Type are loaded explicitly onto the tracked signal so the
                // acknowledged branch below can read Evidence.Type.InternalRef.
                await Db.Entry(existingSignal).Collection(s => s.Evidence).Query().Include(e => e.Type).LoadAsync(cancellationToken);
            }

            if (violations.Count > 0)
            {
                // Build explanation with commitment coverage summary
                var explanation = BuildMissingCoverageExplanation(violations, sourceTitle);
                // Distinct first items of the violations. When the signal was acknowledged, these
                // codes are compared with the stored evidence type refs.
                var newViolatedCommitmentCodes = new List<string>(violations.Select(v => v.Item1).Distinct());

                if (existingSignal == null)
                {
                    // Create new signal
                    existingSignal = new CORSignal
                    {
                        TypeId = missingCoverageTypeId,
                        StatusId = activeStatusId,
                        DetectedAt = now,
                        Explanation = explanation
                    };
                    Db.Set<CORSignal>().Add(existingSignal);
                    // The link row is built from existingSignal.Id, so the signal is saved first
                    // to get its key, and the link is then added and saved separately.
                    await Db.SaveChangesAsync(cancellationToken);

                    Db.Set<CORSignalToSource>().Add(new CORSignalToSource
                    {
                        SignalId = existingSignal.Id,
                        SourceId = sourceId
                    });
                    await Db.SaveChangesAsync(cancellationToken);

                    // Only this path sets SignalCreated; reactivation and explanation refreshes
                    // set SignalUpdated instead.
                    result.SignalCreated = true;
                    logBuffer.Add("Signal created (MissingCoverage)");
                }
                else if (existingSignal.StatusId == acknowledgedStatusId)
                {
                    // Acknowledged: compare set of violated Commitment_eids
                    var existingViolatedEids = new HashSet<string>(
                        existingSignal.Evidence?.Where(e => e.Type?.InternalRef != null).Select(e => e.Type.InternalRef) ?? Array.Empty<string>());
                    // Example: stored {c1, c2} and new {c2, c3} differ, so the signal becomes
                    // active again and the log lists added: c3 and removed: c1. Equal sets keep
                    // the signal acknowledged with its old explanation.
                    var newViolatedEids = new HashSet<string>(newViolatedCommitmentCodes);

                    if (!newViolatedEids.SetEquals(existingViolatedEids))
                    {
                        // New or removed commitments → reactivate
                        existingSignal.StatusId = activeStatusId;
                        // Reactivation clears ResolvedAt, and the new explanation lists the
                        // current violations.
                        existingSignal.ResolvedAt = null;
                        existingSignal.Explanation = explanation;

                        var added = newViolatedEids.Except(existingViolatedEids).ToList();
                        var removed = existingViolatedEids.Except(newViolatedEids).ToList();
                        var changeParts = new List<string>();
                        if (added.Count > 0) changeParts.Add($"added: {string.Join(", ", added)}");
                        if (removed.Count > 0) changeParts.Add($"removed: {string.Join(", ", removed)}");

                        result.SignalUpdated = true;
                        logBuffer.Add($"Signal re-activated from acknowledged (Id={existingSignal.Id}) - evidence changed: {string.Join("; ", changeParts)}");
                    }
                    else
                    {
                        // Same set of violated commitments → keep acknowledged
                        logBuffer.Add($"Signal acknowledged (Id={existingSignal.Id}) - no evidence change, keeping acknowledged status");
                    }
                }
                else if (existingSignal.StatusId == resolvedStatusId)
                {
                    // Reactivate
                    existingSignal.StatusId = activeStatusId;
                    // A resolved signal is reactivated by any violation, with no set comparison,
                    // and ResolvedAt is cleared along with the status change.
                    existingSignal.ResolvedAt = null;
                    existingSignal.Explanation = explanation;
                    result.SignalUpdated = true;
                    logBuffer.Add($"Signal re-activated from resolved (Id={existingSignal.Id})");
                }
                else
                {
                    // Signal is active - update explanation
                    existingSignal.Explanation = explanation;
                    // Any other status is treated as active here: only the explanation is
                    // refreshed, and SignalUpdated is still set.
                    result.SignalUpdated = true;
                }

                // Update evidence
                UpsertCoverageEvidence(existingSignal, violations, sourceId, acceptedAt, authorityRank);

                // Evidence is upserted in every branch above, including an acknowledged signal
                // whose set did not change. This save persists the status, explanation and
                // evidence edits together.
                await Db.SaveChangesAsync(cancellationToken);
            }
            else if (existingSignal != null && existingSignal.StatusId != resolvedStatusId)
            {
                // No violations - resolve the signal
                var wasStatus = existingSignal.StatusId == acknowledgedStatusId ? "acknowledged" : "active";
                existingSignal.StatusId = resolvedStatusId;
                existingSignal.ResolvedAt = now;
                // The earlier explanation listing uncovered commitments is overwritten with a
                // fixed message.
                existingSignal.Explanation = "All commitments from this source are now covered by active achievements.";
                result.SignalResolved = true;
                logBuffer.Add($"Signal resolved (Id={existingSignal.Id}, was {wasStatus})");

                await RemoveObsoleteEvidenceAsync(existingSignal.Id, cancellationToken);
                await Db.SaveChangesAsync(cancellationToken);
            }

            if (logBuffer.Count > 0)
            {
                Log.Info($"MissingCoverage evaluated: sourceId={sourceId}. {string.Join("; ", logBuffer)}");
            }

            return result;
        }

        /// <summary>
        /// Resolves an existing Missing Coverage signal when no commitments remain for the source.
        /// </summary>
        private async Task ResolveExistingMissingCoverageSignalIfAnyAsync(int sourceId, DateTime now, CancellationToken cancellationToken)
        {
            // The same four lookups as the core method, each throwing on a missing reference row.
            var missingCoverageTypeId = await GetSignalTypeIdByInternalRefAsync("missing-coverage", cancellationToken);
            var activeStatusId = await GetStatusIdByInternalRefAsync(SignalStatusActiveRef, cancellationToken);
            var resolvedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusResolvedRef, cancellationToken);
            var acknowledgedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusAcknowledgedRef, cancellationToken);

            var existingSignal = await Db.Set<CORSignalToSource>()
                .Include(x => x.Signal)
                .Where(x => x.Signal != null && x.Signal.TypeId == missingCoverageTypeId && x.SourceId == sourceId)
                .Select(s => s.Signal)
                .FirstOrDefaultAsync(cancellationToken);

            // The core method's resolve branch resolves any signal that is not already resolved.
            // Here only active or acknowledged signals move to resolved, and other statuses stay
            // as they are.
            if (existingSignal != null && (existingSignal.StatusId == activeStatusId || existingSignal.StatusId == acknowledgedStatusId))
            {
                existingSignal.StatusId = resolvedStatusId;
                existingSignal.ResolvedAt = now;
                existingSignal.Explanation = "Source no longer has uncovered commitments (either no commitments found or all are now covered).";

                // Evidence removal and the status change are committed by the same save.
                await RemoveObsoleteEvidenceAsync(existingSignal.Id, cancellationToken);
                await Db.SaveChangesAsync(cancellationToken);

                Log.Info($"Signal resolved: sourceId={sourceId}, type=MissingCoverage, signalId={existingSignal.Id}");
            }
        }

        /// <summary>
        /// Extracts deadline-like and task-commitment statements from a source's text.
        /// Uses text: DetailedSummary > ShortSummary > Description.
        /// </summary>
        private async Task<List<CommitmentDto>> ExtractCommitmentsFromSourceTextAsync(
            int sourceId,
            string sourceTitle,
            string sourceText,
            string textSource,
            DateTime? acceptedAt,
            int estimatedTokens,
            List<string> logBuffer,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The checks run in order and the first one that decides returns: empty text,
            // too-large text, AI result, keyword fallback, then cue fallback.
            if (string.IsNullOrWhiteSpace(sourceText))
            {
                logBuffer.Add($"Source {sourceId}: No text available for extraction");
                return new List<CommitmentDto>();
            }

            // Skip sources that are too large for AI extraction
            if (estimatedTokens > MaxSafeInputTokens)
            {
                logBuffer.Add($"Source {sourceId}: Text too large ({estimatedTokens:N0} > {MaxSafeInputTokens:N0})");
                return new List<CommitmentDto>();
            }

            logBuffer.Add($"Source {sourceId}: Extracting from {textSource} (~{estimatedTokens:N0} tokens)");

            if (_workerAIService != null && estimatedTokens <= MaxSafeInputTokens)
            {
                try
                {
                    var prompt = BuildCommitmentExtractionPrompt(sourceText, sourceTitle);

                    // The completion is capped at 4096 output tokens, separate from the input
                    // budget. An answer that parses to zero commitments returns an empty list
                    // straight away; only an exception falls through to the keyword fallback.
                    var response = await _workerAIService.GenerateCompletionAsync(prompt, maxTokens: 4096, cancellationToken: cancellationToken);
                    var parsedResults = ParseAIExtractionResponse(response, sourceId, logBuffer);

                    if (parsedResults.Count > 0)
                    {
                        logBuffer.Add($"Source {sourceId}: AI extracted {parsedResults.Count} commitment(s)");
                        // ExtractedAt uses the source's acceptance time when known and the current
                        // UTC time otherwise; every branch below follows the same rule.
                        return parsedResults.Select(ec => new CommitmentDto
                        {
                            SourceId = sourceId,
                            Text = ec.CommitmentText,
                            Type = ec.Type,
                            ExtractedFrom = $"AI ({textSource})",
                            ExtractedAt = acceptedAt ?? DateTime.UtcNow
                        }).ToList();
                    }

                    logBuffer.Add($"Source {sourceId}: AI returned no commitments");
                    return new List<CommitmentDto>();
                }
                catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
                {
                    // The filter rethrows cancellation of this call's own token. Any other
                    // exception, including an OperationCanceledException not tied to that token,
                    // leads on to the keyword fallback.
                    logBuffer.Add($"Source {sourceId}: AI extraction failed ({ex.Message}), trying keyword fallback");
                }
            }

            // Keyword fallback runs when AI is unavailable or fails
            var fallbackResults = ExtractCommitmentsUsingKeywordFallback(sourceText);
            // Reached when no AI service is configured or the AI call threw.
            if (fallbackResults.Count > 0)
            {
                logBuffer.Add($"Source {sourceId}: Keyword fallback extracted {fallbackResults.Count} commitment(s)");
                return fallbackResults.Select(ec => new CommitmentDto
                {
                    SourceId = sourceId,
                    Text = ec.CommitmentText,
                    Type = ec.Type,
                    ExtractedFrom = $"Keyword ({textSource})",
                    ExtractedAt = acceptedAt ?? DateTime.UtcNow
                }).ToList();
            }

            // Last resort: check for any commitment-like statements
            if (!ContainsCommitmentCue(sourceText))
            {
                // Without a commitment cue the source yields nothing, and the core method then
                // resolves any open signal for it.
                logBuffer.Add($"Source {sourceId}: No commitment-like statements found in {textSource}");
                return new List<CommitmentDto>();
            }

            // Return generic commitment if text contains commitment cues
            var fallbackText = sourceText.Length > 5000 ? sourceText.Substring(0, 5000) + "..." : sourceText;
            // The whole text becomes one commitment of type Unknown, cut at 5000 characters plus
            // an ellipsis: a 7,200-character text yields 5,003 characters.
            return new List<CommitmentDto>
            {
                new()
                {
                    SourceId = sourceId,
                    Text = fallbackText,
                    Type = "Unknown",
                    ExtractedFrom = $"Fallback ({textSource})",
                    ExtractedAt = acceptedAt ?? DateTime.UtcNow
                }
            };
        }
    }
}
