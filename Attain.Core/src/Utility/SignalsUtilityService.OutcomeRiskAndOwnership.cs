/*
 * Keeps two kinds of signal for each achievement, outcome risk and ownership/accountability, as
 * database rows that move between active, acknowledged and resolved states. Each evaluator loads
 * the achievement without tracking and, when asked, runs the eligibility check; if the achievement
 * fails it, any open signal is resolved. Otherwise the evaluator gathers rule violations, adds an
 * age item when there are other violations, and then creates, re-activates, refreshes or resolves
 * the single signal linked to the achievement through CORAchToSignal. The link and signal lookup
 * is tracked by the context, so edits to the loaded signal are written by the next
 * SaveChangesAsync on that context. The batch entry points pass each achievement to the shared
 * eligible-achievement loop with eligibility checking turned on.
 */
using Microsoft.EntityFrameworkCore;

using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;

namespace Attain.Core.Utility
{
    public partial class SignalsUtilityService : UtilityService, ISignalsUtilityService, IServiceWithCache
    {
        /// <summary>
        /// Evaluates and stores the outcome-risk signal for one achievement. With checkEligibility
        /// false the gate is skipped, so a closed or recent achievement is still evaluated. An
        /// unknown id only logs a warning and changes nothing.
        /// </summary>
        public async Task EvaluateAchievementRiskSignalAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default)
        {
            // One UTC timestamp serves eligibility, age, detection and resolution times, so every
            // value written in one run agrees.
            var now = DateTime.UtcNow;
            // Collects short notes from this method and from the violation evaluator it is handed
            // to; they are written as one log line at the end, and only if any were added.
            var logBuffer = new List<string>();

            var ach = await Db.Set<CORAch>()
                .AsNoTracking()
                .Include(a => a.Status)
                .FirstOrDefaultAsync(a => a.Id == achId, cancellationToken);

            if (ach == null)
            {
                Log.Warning($"OutcomeRisk: Achievement {achId} not found.");
                return;
            }

            if (checkEligibility)
            {
                // An achievement with no status counts as closed.
                var achIsOpen = ach.Status?.Open ?? false;
                if (!IsAchievementEligible(achIsOpen, ach.CreatedAt, now))
                {
                    // An ineligible achievement gets no new evidence; a signal that is still open
                    // is resolved instead, and evaluation stops.
                    await ResolveExistingOutcomeRiskSignalIfAnyAsync(achId, now, cancellationToken);
                    return;
                }
            }

            var violations = await EvaluateOutcomeRiskViolationsAsync(ach, achId, now, logBuffer, cancellationToken);

            // Whole days since creation, rounded down: an achievement created 10.9 days ago gives
            // 10.
            var achievementAgeDays = (int)Math.Floor((now - ach.CreatedAt).TotalDays);
            // The age item is added only next to other violations, so age alone never raises a
            // signal. It also lands in detectedTypes, so passing the threshold changes the
            // evidence set of an acknowledged signal and re-activates it.
            if (violations.Count > 0 && achievementAgeDays >= this.AgeThresholdDays)
            {
                violations.Add(("age-threshold", $"Achievement age is {achievementAgeDays} days (threshold: {this.AgeThresholdDays})."));
                logBuffer.Add($"AgeThreshold: {achievementAgeDays} days");
            }

            // Type and status ids are resolved from their internal references; these ids drive
            // every state comparison below.
            var outcomeRiskTypeId = await GetSignalTypeIdByInternalRefAsync("outcome-risk", cancellationToken);
            var activeStatusId = await GetStatusIdByInternalRefAsync(SignalStatusActiveRef, cancellationToken);
            var resolvedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusResolvedRef, cancellationToken);
            var acknowledgedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusAcknowledgedRef, cancellationToken);

            // This query does not use AsNoTracking, so the signal, its evidence and the evidence
            // types are tracked and the status and text edits below are saved with the context.
            // Only the first matching link is used if several exist.
            var existingLink = await Db.Set<CORAchToSignal>()
                .Include(l => l.Signal)!.ThenInclude(s => s!.Evidence)!.ThenInclude(e => e.Type)
                .FirstOrDefaultAsync(l => l.AchId == achId && l.Signal != null && l.Signal.TypeId == outcomeRiskTypeId, cancellationToken);
            var existingSignal = existingLink?.Signal;

            if (violations.Count > 0)
            {
                var explanation = BuildOutcomeRiskExplanation(violations, achievementAgeDays);
                // The distinct rule types found in this run; they are compared with the stored
                // evidence types when the signal is acknowledged.
                var detectedTypes = violations.Select(v => v.Type).Distinct().ToList();

                if (existingSignal == null)
                {
                    // A new signal starts active, with confidence taken from the count of non-age
                    // violations.
                    existingSignal = new CORSignal
                    {
                        TypeId = outcomeRiskTypeId,
                        StatusId = activeStatusId,
                        DetectedAt = now,
                        Explanation = explanation,
                        Confidence = CalculateOutcomeRiskConfidence(violations)
                    };

                    // Saving here, before the link is built, gives the signal the generated Id
                    // that SignalId needs.
                    Db.Set<CORSignal>().Add(existingSignal);
                    await Db.SaveChangesAsync(cancellationToken);

                    var newAssoc = new CORAchToSignal
                    {
                        SignalId = existingSignal.Id,
                        AchId = achId
                    };
                    Db.Set<CORAchToSignal>().Add(newAssoc);
                    await Db.SaveChangesAsync(cancellationToken);

                    logBuffer.Add("Signal created (OutcomeRisk)");
                }
                else if (existingSignal.StatusId == acknowledgedStatusId)
                {
                    // Signal is acknowledged - don't change it unless evidence changes
                    var currentEvidenceTypes = existingSignal.Evidence?
                        .Where(e => e.Type?.InternalRef != null)
                        .Select(e => e.Type!.InternalRef!)
                        .ToHashSet() ?? [];

                    // The comparison is by set, so order and repeats do not matter. Stored
                    // evidence whose type or reference is null is left out of the current set, and
                    // null Evidence counts as empty.
                    var newEvidenceTypes = detectedTypes.ToHashSet();

                    // Check if evidence has actually changed
                    if (!newEvidenceTypes.SetEquals(currentEvidenceTypes))
                    {
                        // Evidence changed - re-activate the signal
                        existingSignal.StatusId = activeStatusId;
                        existingSignal.ResolvedAt = null;
                        existingSignal.Explanation = explanation;
                        existingSignal.Confidence = CalculateOutcomeRiskConfidence(violations);

                        // Differences in both directions are used only to build the log note, such
                        // as "added: stale-activity; removed: missing-dependency".
                        var addedTypes = newEvidenceTypes.Except(currentEvidenceTypes).ToList();
                        var removedTypes = currentEvidenceTypes.Except(newEvidenceTypes).ToList();
                        var changes = new List<string>();
                        if (addedTypes.Count > 0)
                        {
                            changes.Add($"added: {string.Join(", ", addedTypes)}");
                        }
                        if (removedTypes.Count > 0)
                        {
                            changes.Add($"removed: {string.Join(", ", removedTypes)}");
                        }
                        logBuffer.Add($"Signal re-activated from acknowledged (Id={existingSignal.Id}) - evidence changed: {string.Join("; ", changes)}");
                    }
                    else
                    {
                        // Evidence unchanged - keep acknowledged status
                        logBuffer.Add($"Signal acknowledged (Id={existingSignal.Id}) - no evidence change, keeping acknowledged status");
                    }
                }
                else if (existingSignal.StatusId == resolvedStatusId)
                {
                    // Signal was resolved but conditions remain - re-activate
                    existingSignal.StatusId = activeStatusId;
                    existingSignal.ResolvedAt = null;
                    existingSignal.Explanation = explanation;
                    existingSignal.Confidence = CalculateOutcomeRiskConfidence(violations);
                    logBuffer.Add($"Signal re-activated from resolved (Id={existingSignal.Id})");
                }
                else
                {
                    // Active signal - update it
                    existingSignal.Explanation = explanation;
                    existingSignal.Confidence = CalculateOutcomeRiskConfidence(violations);
                }

                // Evidence is refreshed in every branch that has violations, including an
                // acknowledged signal kept as it is.
                await UpsertEvidenceAsync(existingSignal, violations, achId, achievementAgeDays, cancellationToken);
            }
            else if (existingSignal != null && existingSignal.StatusId != resolvedStatusId)
            {
                // Read before the status is overwritten, so the log shows the state the signal was
                // in.
                var statusInfo = existingSignal.StatusId == acknowledgedStatusId ? "acknowledged" : "active";
                existingSignal.StatusId = resolvedStatusId;
                existingSignal.ResolvedAt = now;
                existingSignal.Explanation = "All outcome risk issues have been resolved. The achievement now has healthy connectivity and recent activity.";

                logBuffer.Add($"Signal resolved (Id={existingSignal.Id}, was {statusInfo})");

                // Removes the old evidence; the save that follows also writes the tracked status,
                // time and explanation changes. A signal that is already resolved, or absent,
                // reaches neither step.
                await RemoveObsoleteEvidenceAsync(existingSignal.Id, cancellationToken);
                await Db.SaveChangesAsync(cancellationToken);
            }

            // An active signal refreshed without any notes from the evaluator writes no log line.
            if (logBuffer.Count > 0)
            {
                Log.Info($"Outcome Risk evaluated: achId={achId}. {string.Join("; ", logBuffer)}");
            }
        }

        /// <summary>
        /// Runs the single-achievement evaluator for each achievement the shared loop selects, with
        /// the eligibility gate on. No cancellation token is passed through, so each evaluation
        /// uses the default one.
        /// </summary>
        public async Task<int> EvaluateAllEligibleOutcomeRiskSignalsAsync()
        {
            return await EvaluateAllEligibleAchievementsAsync(
                "Outcome Risk",
                achId => EvaluateAchievementRiskSignalAsync(achId, checkEligibility: true));
        }

        /// <summary>
        /// Turns violation types into readable text: one phrase for each recognised item, one cause
        /// sentence, an optional stale-activity sentence and at most one action sentence. Missing
        /// dependency takes priority over status inconsistency, which takes priority over stale
        /// activity. Items of other types, such as age-threshold, add no phrase. The method reads
        /// numbers back out of the detail text, so it depends on the wording of the messages.
        /// </summary>
        private string BuildOutcomeRiskExplanation(
            List<(string Type, string Detail)> violations,
            int achievementAgeDays)
        {
            var parts = new List<string>();
            var hasMissingDependency = false;
            var hasStatusInconsistency = false;
            var hasStaleActivity = false;
            int? staleDays = null;
            int? inconsistentCount = null;

            foreach (var v in violations)
            {
                switch (v.Type)
                {
                    case "missing-dependency":
                        hasMissingDependency = true;
                        parts.Add("no connections to other open achievements");
                        break;
                    case "status-inconsistency":
                        hasStatusInconsistency = true;
                        // The count is read from the first word of the detail. "3
                        // upstream/downstream achievement(s) are in Warning..." gives 3. A detail
                        // that starts with "Achievement" does not parse, so the phrase shows 0
                        // unless an earlier item already set the count, because the variable is
                        // not reset.
                        var countStr = v.Detail.Split(' ')[0];
                        if (int.TryParse(countStr, out var count))
                        {
                            inconsistentCount = count;
                        }
                        parts.Add($"inconsistent status with dependencies ({inconsistentCount ?? 0} risky)");
                        break;
                    case "stale-activity":
                        hasStaleActivity = true;
                        // Looks for the first integer followed by the word "days". "has not been
                        // updated in 45 days (threshold: 30)." gives 45. With no match the phrase
                        // falls back to StaleUpdateDays.
                        var words = v.Detail.Split(' ');
                        for (var i = 0; i < words.Length - 1; i++)
                        {
                            if (int.TryParse(words[i], out var days) && words[i + 1] == "days")
                            {
                                staleDays = days;
                                break;
                            }
                        }
                        parts.Add($"no updates for {staleDays ?? StaleUpdateDays}+ days");
                        break;
                }
            }

            // Reached for an empty list or when no item had a recognised type.
            if (parts.Count == 0)
            {
                return "Outcome risk detected. Review the evidence for details.";
            }

            var explanation = $"This achievement shows signs of outcome risk: {string.Join(", ", parts)}.";

            // Only one of the connectivity and status cause sentences is added, and missing
            // dependency wins when both are present. The stale sentence can follow either one.
            if (hasMissingDependency)
            {
                explanation += " Isolated achievements may lack strategic alignment and support.";
            }
            else if (hasStatusInconsistency)
            {
                explanation += " Status misalignment with dependencies suggests incomplete risk assessment or reporting gaps.";
            }

            if (hasStaleActivity)
            {
                explanation += $" The lack of recent activity ({staleDays} days) may indicate reduced focus or abandonment.";
            }

            // The same priority order picks a single action sentence, so an achievement that is
            // both isolated and stale gets only the linking advice.
            if (hasMissingDependency)
            {
                explanation += " Action needed: Link this achievement to strategic objectives or supporting initiatives.";
            }
            else if (hasStatusInconsistency)
            {
                explanation += " Action needed: Review and align status with dependency states.";
            }
            else if (hasStaleActivity)
            {
                explanation += " Action needed: Update progress or close if no longer relevant.";
            }

            return explanation;
        }

        /// <summary>
        /// Each non-age item adds 0.33 and the total is capped at 1.0. One item gives 0.33, three
        /// give 0.99, and four give 1.32, which is clamped to 1.0. Age items add nothing.
        /// </summary>
        private static decimal CalculateOutcomeRiskConfidence(List<(string Type, string Detail)> evidenceItems)
        {
            var primaryViolations = evidenceItems.Count(e => e.Type != "age-threshold");
            return Math.Min(1.0m, primaryViolations * 0.33m);
        }

        /// <summary>
        /// Resolves the achievement's outcome-risk signal once it no longer passes the eligibility
        /// check. A signal that is already resolved, or absent, is left as it is.
        /// </summary>
        private async Task ResolveExistingOutcomeRiskSignalIfAnyAsync(
            int achId,
            DateTime now,
            CancellationToken cancellationToken)
        {
            var outcomeRiskTypeId = await GetSignalTypeIdByInternalRefAsync("outcome-risk", cancellationToken);
            var activeStatusId = await GetStatusIdByInternalRefAsync(SignalStatusActiveRef, cancellationToken);
            var resolvedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusResolvedRef, cancellationToken);

            // The query is tracked, so the status change below is written by the SaveChangesAsync
            // that follows.
            var existingLink = await Db.Set<CORAchToSignal>()
                .Include(l => l.Signal)
                .FirstOrDefaultAsync(l => l.AchId == achId && l.Signal != null && l.Signal.TypeId == outcomeRiskTypeId, cancellationToken);

            var existingSignal = existingLink?.Signal;

            if (existingSignal != null && existingSignal.StatusId != resolvedStatusId)
            {
                existingSignal.StatusId = resolvedStatusId;
                existingSignal.ResolvedAt = now;
                existingSignal.Explanation = "Achievement no longer meets the criteria for outcome risk (either closed or too recent).";

                // Evidence is removed before the single save, so the resolution and the removal
                // are written together.
                await RemoveObsoleteEvidenceAsync(existingSignal.Id, cancellationToken);
                await Db.SaveChangesAsync(cancellationToken);

                Log.Info($"Signal resolved (ineligible): achId={achId}, type=OutcomeRisk, signalId={existingSignal.Id}");
            }
        }

        /// <summary>
        /// Follows the same lifecycle as the outcome-risk evaluator, but uses ownership violations
        /// keyed by RuleCode and the ownership confidence and explanation builders.
        /// </summary>
        public async Task EvaluateOwnershipAccountabilitySignalAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default)
        {
            var now = DateTime.UtcNow;
            var logBuffer = new List<string>();

            var ach = await Db.Set<CORAch>()
                .AsNoTracking()
                .Include(a => a.Status)
                .FirstOrDefaultAsync(a => a.Id == achId, cancellationToken);

            if (ach == null)
            {
                Log.Warning($"OwnershipAccountability: Achievement {achId} not found.");
                return;
            }

            if (checkEligibility)
            {
                var achIsOpen = ach.Status?.Open ?? false;
                if (!IsAchievementEligible(achIsOpen, ach.CreatedAt, now))
                {
                    await ResolveExistingOwnershipAccountabilitySignalIfAnyAsync(achId, now, cancellationToken);
                    return;
                }
            }

            // Unlike the outcome-risk path, this evaluator receives only the id and not the loaded
            // achievement.
            var violations = await EvaluateOwnershipAccountabilityViolationsAsync(achId, now, logBuffer, cancellationToken);

            var achievementAgeDays = (int)Math.Floor((now - ach.CreatedAt).TotalDays);
            // The extra AgeThresholdDays > 0 check means that with a threshold of 0 this path
            // never adds the age item. The outcome-risk path would add it for any achievement that
            // has violations.
            if (violations.Count > 0 && this.AgeThresholdDays > 0 && achievementAgeDays >= this.AgeThresholdDays)
            {
                violations.Add(("age-threshold", $"Achievement age is {achievementAgeDays} days (threshold: {this.AgeThresholdDays})."));
                logBuffer.Add($"AgeThreshold: {achievementAgeDays} days");
            }

            var ownershipTypeId = await GetSignalTypeIdByInternalRefAsync("ownership-and-accountability", cancellationToken);
            var activeStatusId = await GetStatusIdByInternalRefAsync(SignalStatusActiveRef, cancellationToken);
            var resolvedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusResolvedRef, cancellationToken);
            var acknowledgedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusAcknowledgedRef, cancellationToken);

            var existingLink = await Db.Set<CORAchToSignal>()
                .Include(l => l.Signal)!.ThenInclude(s => s!.Evidence)!.ThenInclude(e => e.Type)
                .FirstOrDefaultAsync(l => l.AchId == achId && l.Signal != null && l.Signal.TypeId == ownershipTypeId, cancellationToken);
            var existingSignal = existingLink?.Signal;

            if (violations.Count > 0)
            {
                var explanation = BuildOwnershipAccountabilityExplanation(violations, achievementAgeDays);
                // The rule codes, including age-threshold when it was added; they are compared
                // with the type references of the stored evidence.
                var detectedTypes = violations.Select(v => v.RuleCode).Distinct().ToList();

                if (existingSignal == null)
                {
                    existingSignal = new CORSignal
                    {
                        TypeId = ownershipTypeId,
                        StatusId = activeStatusId,
                        DetectedAt = now,
                        Explanation = explanation,
                        Confidence = CalculateOwnershipConfidence(violations)
                    };

                    // Saved first so that the generated signal Id exists before the association
                    // row refers to it.
                    Db.Set<CORSignal>().Add(existingSignal);
                    await Db.SaveChangesAsync(cancellationToken);

                    var newAssoc = new CORAchToSignal
                    {
                        SignalId = existingSignal.Id,
                        AchId = achId
                    };
                    Db.Set<CORAchToSignal>().Add(newAssoc);
                    await Db.SaveChangesAsync(cancellationToken);

                    logBuffer.Add("Signal created (OwnershipAndAccountability)");
                }
                else if (existingSignal.StatusId == acknowledgedStatusId)
                {
                    // Signal is acknowledged - don't change it unless evidence changes
                    var currentEvidenceTypes = existingSignal.Evidence?
                        .Where(e => e.Type?.InternalRef != null)
                        .Select(e => e.Type!.InternalRef!)
                        .ToHashSet() ?? [];

                    // Equal sets keep the acknowledged state. Any added or removed rule code
                    // re-activates the signal and clears ResolvedAt.
                    var newEvidenceTypes = detectedTypes.ToHashSet();

                    // Check if evidence has actually changed
                    if (!newEvidenceTypes.SetEquals(currentEvidenceTypes))
                    {
                        // Evidence changed - re-activate the signal
                        existingSignal.StatusId = activeStatusId;
                        existingSignal.ResolvedAt = null;
                        existingSignal.Explanation = explanation;
                        existingSignal.Confidence = CalculateOwnershipConfidence(violations);

                        var addedTypes = newEvidenceTypes.Except(currentEvidenceTypes).ToList();
                        var removedTypes = currentEvidenceTypes.Except(newEvidenceTypes).ToList();
                        var changes = new List<string>();
                        if (addedTypes.Count > 0)
                        {
                            changes.Add($"added: {string.Join(", ", addedTypes)}");
                        }
                        if (removedTypes.Count > 0)
                        {
                            changes.Add($"removed: {string.Join(", ", removedTypes)}");
                        }
                        logBuffer.Add($"Signal re-activated from acknowledged (Id={existingSignal.Id}) - evidence changed: {string.Join("; ", changes)}");
                    }
                    else
                    {
                        // Evidence unchanged - keep acknowledged status
                        logBuffer.Add($"Signal acknowledged (Id={existingSignal.Id}) - no evidence change, keeping acknowledged status");
                    }
                }
                else if (existingSignal.StatusId == resolvedStatusId)
                {
                    // Signal was resolved but conditions remain - re-activate
                    existingSignal.StatusId = activeStatusId;
                    existingSignal.ResolvedAt = null;
                    existingSignal.Explanation = explanation;
                    existingSignal.Confidence = CalculateOwnershipConfidence(violations);
                    logBuffer.Add($"Signal re-activated from resolved (Id={existingSignal.Id})");
                }
                else
                {
                    // Active signal - update it
                    existingSignal.Explanation = explanation;
                    existingSignal.Confidence = CalculateOwnershipConfidence(violations);
                }

                // Evidence is refreshed in every branch that has violations, whatever the signal's
                // status.
                await UpsertEvidenceAsync(existingSignal, violations, achId, achievementAgeDays, cancellationToken);
            }
            else if (existingSignal != null && existingSignal.StatusId != resolvedStatusId)
            {
                // Read before the status is overwritten, so the log shows whether the signal was
                // acknowledged or active.
                var statusInfo = existingSignal.StatusId == acknowledgedStatusId ? "acknowledged" : "active";
                existingSignal.StatusId = resolvedStatusId;
                existingSignal.ResolvedAt = now;
                existingSignal.Explanation = $"All ownership and accountability issues have been resolved. The achievement now has clear ownership.";

                logBuffer.Add($"Signal resolved (Id={existingSignal.Id}, was {statusInfo})");

                // Evidence removal and the single save also write the tracked resolution fields. A
                // signal that is already resolved is not touched.
                await RemoveObsoleteEvidenceAsync(existingSignal.Id, cancellationToken);
                await Db.SaveChangesAsync(cancellationToken);
            }

            if (logBuffer.Count > 0)
            {
                Log.Info($"Ownership & Accountability evaluated: achId={achId}. {string.Join("; ", logBuffer)}");
            }
        }

        /// <summary>
        /// Runs the ownership evaluator for each eligible achievement through the shared loop, with
        /// the eligibility gate on and the default cancellation token.
        /// </summary>
        public async Task<int> EvaluateAllEligibleOwnershipAccountabilitySignalsAsync()
        {
            return await EvaluateAllEligibleAchievementsAsync(
                "Ownership & Accountability",
                achId => EvaluateOwnershipAccountabilitySignalAsync(achId, checkEligibility: true));
        }
    }
}
