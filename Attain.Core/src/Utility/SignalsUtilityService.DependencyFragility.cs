/*
 * Finds dependency-fragility problems for an achievement and keeps one "dependency-fragility"
 * signal per achievement in step with them. EvaluateDependencyFragilitySignalAsync loads the
 * achievement and may check eligibility. It then collects (Type, Evidence) pairs from the
 * single-point, depth and fan-in checks, and either upserts the signal with a generated
 * explanation and confidence or resolves an existing one. The nightly entry point selects open
 * achievements past the age threshold and sends each id through that same method.
 * BuildDependencyFragilityExplanation reads numbers and ids back out of the evidence strings, so
 * the wording written by the depth and fan-in checks must keep matching its patterns and colon
 * splits. Log entries from one evaluation go into a buffer and are written as a single line.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Text.RegularExpressions;

namespace Attain.Core.Utility;

public partial class SignalsUtilityService : UtilityService, ISignalsUtilityService
{
    /// <summary>
    /// Loads every eligible id in one query, then awaits evaluateAction for each id in turn, never
    /// in parallel. Batches only group the log output, e.g. 250 ids with a batch size of 100 log
    /// batches 1, 2 and 3 with 100, 100 and 50. An exception from evaluateAction ends the run and
    /// propagates.
    /// </summary>
    protected async Task<int> EvaluateAllEligibleAchievementsAsync(string signalTypeName, Func<int, Task> evaluateAction)
    {
        DateTime now = DateTime.UtcNow;
        // An achievement qualifies only if it was created at least AgeThresholdDays before this
        // moment.
        DateTime cutoff = now.AddDays(-AgeThresholdDays);

        // Achievements with a null Status are excluded. Only ids are read, so each evaluation
        // reloads its own achievement.
        List<int> eligibleAchIds = await Db.Set<CORAch>().AsNoTracking()
            .Where(a => a.Status != null && a.Status.Open && a.CreatedAt <= cutoff)
            .Select(a => a.Id)
            .ToListAsync();

        int processed = 0;
        for (int i = 0; i < eligibleAchIds.Count; i += DefaultBatchSize)
        {
            var batch = eligibleAchIds.Skip(i).Take(DefaultBatchSize).ToList();
            foreach (int achId in batch)
            {
                await evaluateAction(achId);
                processed++;
            }

            // Batch numbers start at 1, as i advances in steps of DefaultBatchSize.
            Log.Info($"Nightly {signalTypeName} evaluation batch {i / DefaultBatchSize + 1}: processed={batch.Count}.");
        }

        Log.Info($"Nightly {signalTypeName} evaluation completed. Eligible achievements processed={processed}.");
        return processed;
    }

    /// <summary>
    /// Removes internal achievement logic details from the reason text for audience signals.
    /// Strips scoring, thresholds, match modes, and matched achievement titles.
    /// </summary>
    private static string MaskAchievementTitleInReason(string reason)
    {
        // Null input gives an empty string. Whitespace-only input is returned unchanged, without
        // trimming.
        if (string.IsNullOrWhiteSpace(reason))
        {
            return reason ?? string.Empty;
        }

        // The lazy ".*?" stops at the first "(Score: n)" on the same line, because "." does not
        // match a newline. A "Best match:" line with no score on that line is therefore kept.
        string updated = Regex.Replace(
            reason,
            @"Best match:.*?\(Score:\s*[\d\.]+\)\s*\n?",
            string.Empty,
            RegexOptions.IgnoreCase);

        // Removes only the label and its number, plus one optional trailing newline. Other text on
        // that line stays.
        updated = Regex.Replace(
            updated,
            @"Threshold:\s*[\d\.]+\s*\n?",
            string.Empty,
            RegexOptions.IgnoreCase);

        // Drops the rest of the line after "Mode:". The following \s* can also swallow later blank
        // lines and the leading spaces of the next line.
        updated = Regex.Replace(
            updated,
            @"Mode:\s*[^\n]+\s*\n?",
            string.Empty,
            RegexOptions.IgnoreCase);

        // Removals can leave runs of empty lines, so three or more consecutive "\n" are collapsed
        // into one blank line before the final trim.
        updated = Regex.Replace(updated, @"\n{3,}", "\n\n");
        return updated.Trim();
    }

    /// <summary>
    /// Gathers every violation type before touching the signal, so the upsert always sees the full
    /// current set and can compare it with stored evidence.
    /// </summary>
    public async Task EvaluateDependencyFragilitySignalAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default)
    {
        DateTime now = DateTime.UtcNow;
        List<string> logBuffer = [];

        CORAch? ach = await Db.Set<CORAch>()
            .AsNoTracking()
            .Include(a => a.Status)
            .FirstOrDefaultAsync(a => a.Id == achId, cancellationToken);

        // A missing achievement leaves any existing signal unchanged.
        if (ach == null)
        {
            Log.Warning($"DependencyFragility: Achievement {achId} not found.");
            return;
        }

        // If called from nightly batch, check eligibility (status open + beyond age threshold)
        if (checkEligibility)
        {
            // A null Status counts as not open, which makes the achievement ineligible.
            bool statusOpen = ach.Status?.Open ?? false;
            if (!IsAchievementEligible(statusOpen, ach.CreatedAt, now))
            {
                // Not eligible — resolve any Active signal and return
                await ResolveSignalIfAnyAsync(achId, "dependency-fragility", cancellationToken);
                return;
            }
        }

        // Each check returns its own pairs, so one achievement can carry several violation types
        // at once.
        List<(string Type, string Evidence)> violations = [];

        // 1. Single Point of Failure (DF-A)
        violations.AddRange(await EvaluateSinglePointOfFailureViolationsAsync(achId, logBuffer, cancellationToken));

        // 2. Excessive Depth (DF-B)
        violations.AddRange(await EvaluateExcessiveDepthViolationsAsync(achId, ach.Level, logBuffer, cancellationToken));

        // 3. Excessive Fan-In (DF-C)
        violations.AddRange(await EvaluateFanInViolationsAsync(achId, ach.Level, logBuffer, cancellationToken));

        // Calculate achievement age
        int achievementAgeDays = (int)Math.Floor((now - ach.CreatedAt).TotalDays);

        // Apply final violations to signal
        if (violations.Count > 0)
        {
            // Check for age threshold violation (supplementary factor only)
            if (AgeThresholdDays > 0 && achievementAgeDays >= AgeThresholdDays)
            {
                // Age is added only when another violation already exists, so age alone never
                // creates or keeps a signal. For example, with a threshold of 30 and an
                // achievement 30.6 days old, the floor gives 30, and 30 >= 30 adds the item.
                violations.Add(("age-threshold", $"Achievement age is {achievementAgeDays} days (threshold: {AgeThresholdDays})."));
                logBuffer.Add($"AgeThreshold: {achievementAgeDays} days");
            }

            string explanation = BuildDependencyFragilityExplanation(violations, achievementAgeDays);
            // The set of type names, not the evidence text, is what the acknowledged case compares
            // against stored evidence.
            HashSet<string> currentTypeRefs = new(violations.Select(v => v.Type));
            await UpsertDependencyFragilitySignalAsync(achId, violations, explanation, currentTypeRefs, now, achievementAgeDays, logBuffer, cancellationToken);
        }
        else if (await ResolveSignalIfAnyAsync(achId, "dependency-fragility", cancellationToken))
        {
            // The entry is added only when the resolve call returns true, so an achievement with
            // no signal adds nothing to the log.
            logBuffer.Add("Signal resolved (no violations).");
        }

        if (logBuffer.Count > 0)
        {
            // An evaluation that changed nothing and found nothing writes no log line.
            Log.Info($"DependencyFragility evaluated: achId={achId}. {string.Join("; ", logBuffer)}");
        }
    }

    /// <summary>
    /// Eligibility is checked again for each achievement, so one that stopped qualifying after the
    /// id query has its signal resolved instead of re-evaluated. No cancellation token is passed.
    /// </summary>
    public async Task<int> EvaluateAllEligibleDependencyFragilitySignalsAsync()
    {
        return await EvaluateAllEligibleAchievementsAsync("Dependency Fragility",
            achId => EvaluateDependencyFragilitySignalAsync(achId, checkEligibility: true));
    }

    /// <summary>
    /// Depth is measured only for achievements that appear as a child in at least one link.
    /// </summary>
    private async Task<List<(string Type, string Evidence)>> EvaluateExcessiveDepthViolationsAsync(
        int achId,
        int achLevel,
        List<string> logBuffer,
        CancellationToken cancellationToken)
    {
        // Empty list means no depth violation; the caller adds nothing.
        var violations = new List<(string Type, string Evidence)>();

        // Skip DF-B/DF-C for L1 achievements (inherently have no downstream dependents)
        if (achLevel == 1)
        {
            // A level-1 achievement returns no violations without any database query.
            return violations;
        }

        // Check if this achievement is downstream (has parents) - only downstream achievements can have excessive depth
        bool isDownstream = await Db.Set<CORAchToAch>()
            .AsNoTracking()
            .AnyAsync(l => l.ChildId == achId, cancellationToken);

        // An achievement that is never a child in any link cannot have a depth violation and
        // returns early.
        if (!isDownstream)
        {
            return violations; // Depth doesn't apply to standalone or upstream achievements
        }

        // Gets the longest chain length and a printable form of that path in a single call.
        var (maxDepth, deepestPath) = await CalculateMaxDependencyDepthAsync(achId, cancellationToken);

        // DF-B: excessive-depth (deep dependency chain)
        if (maxDepth > MaxSafeDependencyDepth)
        {
            // The "(N levels)" wording is read back by the depth regex in
            // BuildDependencyFragilityExplanation. The check is strictly greater than
            // MaxSafeDependencyDepth, so a depth equal to it passes.
            violations.Add(("excessive-dependency-depth", $"Dependency chain depth exceeds safe threshold ({maxDepth} levels)."));
            // The path after the first colon becomes the "Deepest path" text in the explanation.
            violations.Add(("max-dependency-depth", $"Deepest dependency path: {deepestPath}"));
            logBuffer.Add($"DF-B: ExcessiveDependencyDepth (maxDepth={maxDepth}, level={achLevel})");
        }

        return violations;
    }

    /// <summary>
    /// Counts the distinct achievements linked as parents of this one and flags the count once it
    /// reaches FanInThreshold.
    /// </summary>
    private async Task<List<(string Type, string Evidence)>> EvaluateFanInViolationsAsync(
        int achId,
        int achLevel,
        List<string> logBuffer,
        CancellationToken cancellationToken)
    {
        // Empty list means no fan-in violation.
        var violations = new List<(string Type, string Evidence)>();

        // Skip DF-B/DF-C for L1 achievements (inherently have no downstream dependents)
        if (achLevel == 1)
        {
            // Level-1 achievements are skipped before any query, as in the depth check.
            return violations;
        }

        // Distinct removes duplicate links, so two links to the same parent count once.
        List<int> dependentIds = await Db.Set<CORAchToAch>()
            .AsNoTracking()
            .Where(l => l.ChildId == achId)
            .Select(l => l.ParentId)
            .Distinct()
            .ToListAsync(cancellationToken);

        // Without any parent link there is nothing to count.
        if (dependentIds.Count == 0)
        {
            return violations; // No fan-in to check
        }

        // Because of the Distinct above, this is the number of unique parent ids.
        int fanInCount = dependentIds.Count;

        // DF-C: high-fan-in (too many direct dependents)
        if (fanInCount >= FanInThreshold)
        {
            // "has N direct dependents" is the phrase the fan-in regex parses back; the threshold
            // test is inclusive (>=).
            violations.Add(("excessive-fan-in", $"Achievement has {fanInCount} direct dependents, exceeding safe threshold."));
            // Ids after the colon are reused in the explanation, where more than three add an
            // "affects N outcomes" sentence.
            violations.Add(("fan-in-count", $"Direct dependent achievement IDs: {string.Join(",", dependentIds)}"));
            logBuffer.Add($"DF-C: ExcessiveFanIn (count={fanInCount})");
        }

        return violations;
    }

    /// <summary>
    /// Breadth-first walk over the childrenOf map. For {1:[2,3], 2:[3]} and root 1 it returns
    /// {2,3}. The root is included only if a cycle leads back to it.
    /// </summary>
    private static HashSet<int> CollectDescendants(Dictionary<int, List<int>> childrenOf, int rootChildId)
    {
        // Also serves as the visited set. A node is queued only when first added, so cycles and
        // shared children cannot cause repeat visits.
        HashSet<int> descendants = [];
        Queue<int> queue = new();
        queue.Enqueue(rootChildId);

        while (queue.Count > 0)
        {
            int current = queue.Dequeue();
            // Ids with no map entry are leaves and contribute nothing.
            if (childrenOf.TryGetValue(current, out List<int>? children))
            {
                foreach (int child in children)
                {
                    if (descendants.Add(child))
                    {
                        queue.Enqueue(child);
                    }
                }
            }
        }

        return descendants;
    }

    /// <summary>
    /// Creates the signal if the achievement has none of this type; otherwise updates it according
    /// to its current status.
    /// </summary>
    async Task UpsertDependencyFragilitySignalAsync(int achId, List<(string Type, string Evidence)> evidenceItems, string explanation, HashSet<string> currentViolationTypeRefs, DateTime now, int achievementAgeDays, List<string> logBuffer, CancellationToken cancellationToken)
    {
        // Throws InvalidOperationException if the "dependency-fragility" type row is absent,
        // before any write.
        int signalTypeId = await GetSignalTypeIdByInternalRefAsync("dependency-fragility", cancellationToken);
        int activeStatusId = await GetStatusIdByInternalRefAsync(SignalStatusActiveRef, cancellationToken);
        int resolvedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusResolvedRef, cancellationToken);
        int acknowledgedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusAcknowledgedRef, cancellationToken);

        // Tracked on purpose, with evidence and evidence types, because the signal is changed in
        // place and its stored types are compared below. Only the first matching link is used.
        CORAchToSignal? link = await Db.Set<CORAchToSignal>()
            .Include(l => l.Signal)
            .ThenInclude(s => s.Evidence)
            .ThenInclude(e => e.Type)
            .FirstOrDefaultAsync(l => l.AchId == achId && l.Signal != null && l.Signal.TypeId == signalTypeId, cancellationToken);

        // A link whose Signal did not load is handled like no link, so a new signal is created.
        if (link?.Signal == null)
        {
            // A new signal always starts Active, with DetectedAt set to this evaluation's time.
            CORSignal s = new()
            {
                TypeId = signalTypeId,
                StatusId = activeStatusId,
                DetectedAt = now,
                Explanation = explanation,
                Confidence = CalculateDependencyFragilityConfidence(evidenceItems)
            };

            Db.Set<CORSignal>().Add(s);
            // Saved first so the database assigns s.Id, which the link row below needs.
            await Db.SaveChangesAsync(cancellationToken);

            // The link is added only after the signal has an id.
            Db.Set<CORAchToSignal>().Add(new CORAchToSignal
            {
                SignalId = s.Id,
                AchId = achId
            });
            // The link is saved before evidence is written, so the signal is already attached to
            // the achievement by then.
            await Db.SaveChangesAsync(cancellationToken);

            // Evidence is written last, for a signal that now has both an id and a link.
            await UpsertEvidenceAsync(s, evidenceItems, achId, achievementAgeDays, cancellationToken);
            logBuffer.Add($"Signal created (DependencyFragility, Id={s.Id}).");
        }
        else
        {
            // Existing signal: the branch taken depends on its current status.
            CORSignal s = link.Signal;

            // Check if signal was acknowledged
            if (s.StatusId == acknowledgedStatusId)
            {
                // Signal is acknowledged — check if the Catastrophic Risk evidence
                // has changed since the last acknowledgement. The acknowledgement persists
                // as long as the evidence stays the same: if current violations match the
                // existing evidence types, keep the signal acknowledged. If they differ
                // (added or removed vulnerabilities), re-activate to Active and update evidence.
                HashSet<string> existingViolationTypeRefs = new(
                    s.Evidence?.Where(e => e.Type != null).Select(e => e.Type!.InternalRef ?? string.Empty) ?? Enumerable.Empty<string>());

                // Only type names are compared. A changed number inside the same type, such as
                // depth going from 7 to 8, keeps the acknowledgement.
                bool evidenceChanged = !currentViolationTypeRefs.SetEquals(existingViolationTypeRefs);

                if (evidenceChanged)
                {
                    // A changed set of types clears the acknowledgement and marks the signal
                    // Active again.
                    s.StatusId = activeStatusId;
                    s.ResolvedAt = null;
                    s.Explanation = explanation;
                    s.Confidence = CalculateDependencyFragilityConfidence(evidenceItems);

                    string addedViolations = string.Join(", ", currentViolationTypeRefs.Except(existingViolationTypeRefs));
                    string removedViolations = string.Join(", ", existingViolationTypeRefs.Except(currentViolationTypeRefs));
                    logBuffer.Add($"Signal re-activated from acknowledged (Id={s.Id}): added=[{addedViolations}], removed=[{removedViolations}].");
                }
                else
                {
                    // Explanation and confidence stay as they were; only the evidence rows are
                    // refreshed below.
                    logBuffer.Add($"Signal acknowledged (Id={s.Id}) — evidence unchanged, keeping acknowledged status.");
                }

                // Update evidence vulnerabilities regardless
                await UpsertEvidenceAsync(s, evidenceItems, achId, achievementAgeDays, cancellationToken);
                // Saves both the status change and the evidence update together.
                await Db.SaveChangesAsync(cancellationToken);
            }
            else if (s.StatusId == resolvedStatusId)
            {
                // Signal was resolved but violations still present: re-activate and update
                s.StatusId = activeStatusId;
                // Clearing ResolvedAt keeps a reopened signal from looking resolved.
                s.ResolvedAt = null;
                // Rebuilt from the current violations so the text matches the refreshed evidence.
                s.Explanation = explanation;
                // Recalculated because the set of violations may differ from when the signal was
                // resolved.
                s.Confidence = CalculateDependencyFragilityConfidence(evidenceItems);
                // Evidence is rewritten before the save so it matches the reopened signal.
                await UpsertEvidenceAsync(s, evidenceItems, achId, achievementAgeDays, cancellationToken);
                // One save covers the status, text, confidence and evidence changes.
                await Db.SaveChangesAsync(cancellationToken);
                // Logged only after the save succeeds.
                logBuffer.Add($"Signal re-activated from resolved (Id={s.Id}).");
            }
            else // Already Active
            {
                // Status and DetectedAt stay unchanged; only text, confidence and evidence follow
                // the latest run.
                s.Explanation = explanation;
                s.Confidence = CalculateDependencyFragilityConfidence(evidenceItems);
                // Refreshes the stored evidence so later acknowledgement comparisons use current
                // types.
                await UpsertEvidenceAsync(s, evidenceItems, achId, achievementAgeDays, cancellationToken);
                // Persists the refreshed text, confidence and evidence.
                await Db.SaveChangesAsync(cancellationToken);
                // Still logged when nothing actually changed, since every Active run is treated as
                // an update.
                logBuffer.Add($"Signal updated (Id={s.Id}).");
            }
        }
    }

    /// <summary>
    /// Sets flags and pulls numbers out of each evidence string, then adds one cause sentence,
    /// optional depth and fan-in details, and a single action sentence.
    /// </summary>
    private string BuildDependencyFragilityExplanation(List<(string Type, string Evidence)> evidenceItems, int achievementAgeDays)
    {
        List<string> violations = [];
        bool singlePointOfFailure = false;
        bool upstreamChokePoint = false;
        bool noParallelPaths = false;
        bool excessiveDepth = false;
        bool highFanIn = false;
        string? affectedNodes = null;
        string? fanInIds = null;
        string? maxPath = null;
        int? maxDepth = null;
        int? fanInCount = null;

        // Unknown types, including age-threshold, match no case and are ignored.
        foreach ((string type, string evidence) in evidenceItems)
        {
            switch (type)
            {
                case "single-direct-support":
                    singlePointOfFailure = true;
                    violations.Add("only one direct supporting achievement");
                    break;

                case "upstream-choke-point":
                    upstreamChokePoint = true;
                    // Captures everything after "node(s) " to the end of the evidence. If
                    // no-parallel-paths also appears, whichever item comes later sets
                    // affectedNodes.
                    Match chokeMatch = Regex.Match(evidence ?? string.Empty, @"node\(s\)\s+(.+)$");
                    if (chokeMatch.Success)
                    {
                        affectedNodes = chokeMatch.Groups[1].Value;
                    }
                    // The threshold value comes from configuration, not from the evidence text.
                    violations.Add($"hidden choke point affecting {UpstreamChokePointThreshold}+ outcomes");
                    break;

                case "no-parallel-paths":
                    noParallelPaths = true;
                    // Splits only at the first colon, so node lists that contain colons stay
                    // whole.
                    string[] noParallelParts = (evidence ?? string.Empty).Split(':', 2);
                    if (noParallelParts.Length > 1)
                    {
                        affectedNodes = noParallelParts[1].Trim();
                    }
                    violations.Add("seemingly independent paths converge");
                    break;

                case "excessive-dependency-depth":
                // Both the current and the older type name are accepted.
                case "excessive-depth":
                    excessiveDepth = true;
                    // Example: "...threshold (7 levels)." gives maxDepth 7. With no match,
                    // maxDepth stays null and the configured limit is shown later.
                    Match depthMatch = Regex.Match(evidence ?? string.Empty, @"\((\d+)\s+levels\)");
                    if (depthMatch.Success && int.TryParse(depthMatch.Groups[1].Value, out int depthValue))
                    {
                        maxDepth = depthValue;
                    }
                    violations.Add("excessively deep dependency chain");
                    break;

                case "max-dependency-depth":
                    // A path without a colon leaves maxPath null, and the "Deepest path" sentence
                    // is left out.
                    string[] depthParts = (evidence ?? string.Empty).Split(':', 2);
                    if (depthParts.Length > 1)
                    {
                        maxPath = depthParts[1].Trim();
                    }
                    break;

                case "excessive-fan-in":
                case "high-fan-in":
                    highFanIn = true;
                    // Also accepts "has N parents", so either wording yields the count.
                    Match fanInMatch = Regex.Match(evidence ?? string.Empty, @"has (\d+)\s+(direct dependents|parents)");
                    if (fanInMatch.Success && int.TryParse(fanInMatch.Groups[1].Value, out int fanInValue))
                    {
                        fanInCount = fanInValue;
                    }
                    violations.Add("excessive fan-in");
                    break;

                case "fan-in-count":
                    // Example: "Direct dependent achievement IDs: 4,9,12" gives fanInIds "4,9,12".
                    string[] fanInParts = (evidence ?? string.Empty).Split(':', 2);
                    if (fanInParts.Length > 1)
                    {
                        fanInIds = fanInParts[1].Trim();
                        string[] ids = fanInIds.Split(',', StringSplitOptions.RemoveEmptyEntries);
                        if (ids.Length > 0)
                        {
                            // ??= keeps a count already taken from excessive-fan-in, so here the
                            // id count 3 applies only if none was set earlier.
                            fanInCount ??= ids.Length;
                        }
                    }
                    // Last fallback: the first run of digits anywhere in the evidence, which for
                    // an id list is the first id.
                    Match countMatch = Regex.Match(evidence ?? string.Empty, @"(\d+)");
                    if (countMatch.Success && int.TryParse(countMatch.Groups[1].Value, out int count))
                    {
                        fanInCount ??= count;
                    }
                    break;
            }
        }

        // Supplementary types alone add no phrase, so only the generic sentence is returned.
        if (violations.Count == 0)
        {
            return "Dependency fragility detected. Review the evidence for details.";
        }

        // Phrases follow evidence order, e.g. "...structure: excessively deep dependency chain,
        // excessive fan-in."
        string explanation = "This achievement has a fragile dependency structure: " + string.Join(", ", violations) + ".";

        // Add root cause/significance context
        if (singlePointOfFailure)
        {
            // Single point of failure takes priority, so the converging-path sentences are skipped
            // even when those flags are set.
            explanation += " A single point of failure means any delay or failure in the supporting achievement directly impacts this outcome.";
        }
        else if (noParallelPaths && upstreamChokePoint)
        {
            // Special handling for parallel paths converging
            explanation += " Multiple paths appear redundant but converge on shared dependencies (nodes: " +
                (affectedNodes ?? "unknown") +
                "), creating hidden single points of failure across upstream outcomes.";
        }
        else if (noParallelPaths)
        {
            // Used only when no-parallel-paths appears without a choke point.
            explanation += " Supporting paths that appear independent actually converge on shared nodes (" +
                (affectedNodes ?? "unknown") +
                "), reducing true redundancy.";
        }

        if (excessiveDepth)
        {
            // Falls back to MaxSafeDependencyDepth when no level count could be parsed.
            explanation += $" The deep dependency chain ({maxDepth ?? MaxSafeDependencyDepth} levels) increases coordination overhead and risk of cascading delays.";
            if (!string.IsNullOrWhiteSpace(maxPath))
            {
                // Added only when a non-blank path was parsed from the evidence.
                explanation += $" Deepest path: {maxPath}.";
            }
        }

        if (highFanIn)
        {
            // Falls back to FanInThreshold when no count could be parsed.
            explanation += $" Too many achievements ({fanInCount ?? FanInThreshold}) depend on this single point, creating an execution bottleneck.";
            if (!string.IsNullOrWhiteSpace(fanInIds))
            {
                // The ids are counted again from the text, so this can differ from fanInCount if
                // the parsed counts disagree.
                int affectedCount = fanInIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Length;
                if (affectedCount > 3)
                {
                    // Printed only for more than three ids.
                    explanation += $" This affects {affectedCount} different outcomes.";
                }
            }
        }

        // Add mitigation guidance
        if (singlePointOfFailure)
        {
            // At most one action sentence is added, chosen in this priority order.
            explanation += " Action needed: Add alternative supporting achievements to reduce single point of failure risk.";
        }
        else if (noParallelPaths || upstreamChokePoint)
        {
            // Also covers a choke point on its own, which gets no cause sentence above.
            explanation += " Action needed: Review and strengthen shared dependencies, or redesign to create true parallel paths.";
        }
        else if (excessiveDepth)
        {
            // Used only when neither a single point nor converging paths were found.
            explanation += " Action needed: Consider simplifying the dependency structure or breaking into smaller, more manageable chains.";
        }
        else if (highFanIn)
        {
            // Reached only when fan-in is the only headline problem.
            explanation += " Action needed: Distribute dependencies across multiple supporting achievements to reduce bottleneck risk.";
        }

        // The returned text is stored as the signal's Explanation by the upsert.
        return explanation;
    }

    private static decimal CalculateDependencyFragilityConfidence(List<(string Type, string Evidence)> evidenceItems)
    {
        // Supplementary evidence types (age-threshold, max-dependency-depth, fan-in-count) do not count towards confidence.
        HashSet<string> supplementary = new() { "age-threshold", "max-dependency-depth", "fan-in-count" };
        // Every other item counts, whatever its type, including ones from the single-point check.
        int criticalEvidenceCount = evidenceItems.Count(e => !supplementary.Contains(e.Type));
        // Each counted item adds 0.33: one gives 0.33, two give 0.66, three give 0.99, and four or
        // more are capped at 1.0. Depth plus fan-in counts as two, since their paired detail items
        // are supplementary.
        decimal confidence = Math.Min(1.0m, criticalEvidenceCount * 0.33m);

        return confidence;
    }

    /// <summary>
    /// Returns the id of the first row whose InternalRef matches exactly, and throws if there is
    /// none.
    /// </summary>
    protected async Task<int> GetSignalTypeIdByInternalRefAsync(string internalRef, CancellationToken cancellationToken = default)
    {
        REFSignalType? type = await Db.Set<REFSignalType>()
            .AsNoTracking()
            .FirstOrDefaultAsync(t => t.InternalRef == internalRef, cancellationToken);
        if (type == null)
        {
            throw new InvalidOperationException($"REFSignalType not found for signal type InternalRef={internalRef}");
        }
        return type.Id;
    }
    /// <summary>
    /// Deletes every evidence row of the signal directly in the database. Since ExecuteDeleteAsync
    /// bypasses the change tracker, evidence entities already loaded in this context stay as they
    /// were.
    /// </summary>
    protected async Task<int> RemoveObsoleteEvidenceAsync(int signalId, CancellationToken cancellationToken = default)
    {
        // A non-positive id returns 0 without querying.
        if (signalId <= 0)
            return 0;

        int removed = await Db.Set<SignalEvidence>()
            .Where(e => e.SignalId == signalId)
            .ExecuteDeleteAsync(cancellationToken);

        // Logs only when rows were actually deleted.
        if (removed > 0)
            Log.Info($"Removed {removed} obsolete evidence record(s) for signal {signalId}.");

        return removed;
    }
}
