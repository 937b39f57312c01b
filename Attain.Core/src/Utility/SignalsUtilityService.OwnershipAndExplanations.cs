/*
 * Finds two ownership problems for an achievement, a missing owner and too many owner changes
 * within a recent window. It turns the resulting rule-code and reason pairs into a stakeholder
 * explanation and a confidence score. The rule codes "missing-owner" and "owner-churn" tie the
 * evaluator to the explanation builder, which also reads the change count back out of the churn
 * reason text. A separate path resolves an existing ownership signal. Another builds an AI prompt
 * from a signal's type, evidence and timing, then stores the prompt and the completion on the
 * signal as a reusable cache. Nested classes describe achievement fields, the JSON shapes of
 * extracted commitments and evaluation outcomes.
 */
using System.Text.Json;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Contract.Services;
using Attain.Storage;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Microsoft.EntityFrameworkCore;
using System.Composition;
using System.Linq;
using System.Text;

namespace Attain.Core.Utility
{
    public partial class SignalsUtilityService : UtilityService, ISignalsUtilityService
    {
        #region OwnershipAndAccountability Detection Methods

        /// <summary>
        /// Evaluates ownership and accountability violations for an achievement (OA-1, OA-2).
        /// </summary>
        private async Task<List<(string RuleCode, string Reason)>> EvaluateOwnershipAccountabilityViolationsAsync(int achId, DateTime now, List<string> logBuffer, CancellationToken cancellationToken)
        {
            var violations = new List<(string, string)>();

            // OA-1: Missing owner
            bool hasOwner = await Db.Set<CORAchToInd>().AsNoTracking()
                .AnyAsync(l => l.AchId == achId && l.Role.Mask == Attain.Contract.Enums.Role.Owner, cancellationToken);

            // An owner exists only if some achievement-to-individual link has a role whose mask
            // equals Owner, so links with other roles never count.
            if (!hasOwner)
            {
                violations.Add(("missing-owner", "Achievement has no assigned owner."));
                logBuffer.Add("OA-1: MissingOwner");
            }

            // OA-2: Owner churn
            var churnCutoff = now.AddDays(-OwnerChurnWindowDays);
            // Each history row for this achievement whose role is Owner and which was modified on
            // or after the cutoff counts as one change, so re-saving the same owner also adds to
            // the count.
            var ownerChangeCount = await Db.Set<CORAchToIndHistory>().AsNoTracking()
                .Where(h => h.AchId == achId && Db.Set<SECRole>().Any(r => r.Id == h.RoleId && r.Mask == Attain.Contract.Enums.Role.Owner) && h.ModifiedAt >= churnCutoff)
                .CountAsync(cancellationToken);

            // The comparison is inclusive: with a threshold of 3, exactly three changes in the
            // window already raise owner churn.
            if (ownerChangeCount >= OwnerChurnThreshold)
            {
                // The word order here matters, because BuildOwnershipAccountabilityExplanation
                // takes the third space-separated word as the change count.
                var reason = $"Owner changed {ownerChangeCount} times in the last 30 days (threshold: 3).";
                violations.Add(("owner-churn", reason));
                logBuffer.Add($"OA-2: OwnerChurn ({ownerChangeCount} changes in 30 days)");
            }

            // When neither rule fires, the list is empty; the log lines have already been appended
            // to the caller's buffer as a side effect.
            return violations;
        }

        /// <summary>
        /// Builds a human-friendly explanation for OwnershipAndAccountability signals.
        /// Formats the explanation to be clear, actionable, and meaningful for stakeholders.
        /// </summary>
        private string BuildOwnershipAccountabilityExplanation(List<(string RuleCode, string Reason)> violations, int achievementAgeDays)
        {
            var concerns = new List<string>();
            bool hasSpoofingConcern = false;
            bool hasChurnConcern = false;
            int? churnCount = null;

            foreach (var violation in violations)
            {
                if (violation.RuleCode == "missing-owner")
                {
                    hasSpoofingConcern = true;
                    concerns.Add("no assigned owner");
                }
                else if (violation.RuleCode == "owner-churn")
                {
                    hasChurnConcern = true;
                    // Example: "Owner changed 4 times in the last 30 days" splits into "Owner",
                    // "changed", "4" and so on, so index 2 parses to 4. If parsing fails,
                    // churnCount stays null and the text shows 0.
                    var churnMatch = violation.Reason.Split(' ');
                    if (churnMatch.Length > 2 && int.TryParse(churnMatch[2], out int count))
                        churnCount = count;
                    concerns.Add($"frequent ownership changes ({churnCount ?? 0} in 30 days)");
                }
            }

            // An empty list, or one holding only unrecognised rule codes, falls back to this
            // generic message instead of an empty concern sentence.
            if (concerns.Count == 0)
                return "Ownership and accountability concerns detected. Review the evidence for details.";

            // Example: with both violations and 4 changes, the result is "...concerns: no assigned
            // owner and frequent ownership changes (4 in 30 days)."
            var explanation = $"This achievement shows ownership and accountability concerns: " + string.Join(" and ", concerns) + ".";

            // Add context about age if relevant
            if (achievementAgeDays >= AgeThresholdDays)
            {
                explanation += $" The achievement has been active for {achievementAgeDays} days, making stable ownership important for success.";
            }

            // Add actionable guidance
            if (hasSpoofingConcern)
            {
                // The missing-owner guidance wins over the churn guidance, so at most one action
                // sentence is appended.
                explanation += " Action needed: Assign a clear owner to ensure accountability.";
            }
            else if (hasChurnConcern)
            {
                explanation += " Action needed: Stabilize ownership to maintain continuity and accountability.";
            }

            return explanation;
        }

        /// <summary>
        /// Calculates confidence score for OwnershipAndAccountability signal based on evidence.
        /// Higher confidence if multiple concerns are detected.
        /// </summary>
        private static decimal CalculateOwnershipConfidence(List<(string RuleCode, string Reason)> evidenceItems)
        {
            // Each evidence item other than "age-threshold" adds 0.50, capped at 1.0: one concern
            // gives 0.50, and two or more give 1.00.
            var concernCount = evidenceItems.Count(e => e.RuleCode != "age-threshold");
            return Math.Min(1.0m, concernCount * 0.50m);
        }

        /// <summary>
        /// Resolves an existing OwnershipAndAccountability signal if the achievement no longer meets the criteria
        /// (either closed or too recent).
        /// </summary>
        private async Task ResolveExistingOwnershipAccountabilitySignalIfAnyAsync(int achId, DateTime now, CancellationToken cancellationToken)
        {
            int ownershipTypeId = await GetSignalTypeIdByInternalRefAsync("ownership-and-accountability", cancellationToken);
            int activeStatusId = await GetStatusIdByInternalRefAsync(SignalStatusActiveRef, cancellationToken);
            int resolvedStatusId = await GetStatusIdByInternalRefAsync(SignalStatusResolvedRef, cancellationToken);

            // The query is tracked so that the status change can be saved. It takes the first
            // ownership-type link whatever its status, and nothing happens if that signal is
            // already resolved.
            var existingSignal = (await Db.Set<CORAchToSignal>()
                .Include(l => l.Signal)
                .FirstOrDefaultAsync(l => l.AchId == achId && l.Signal != null && l.Signal.TypeId == ownershipTypeId, cancellationToken))?.Signal;

            if (existingSignal != null && existingSignal.StatusId != resolvedStatusId)
            {
                existingSignal.StatusId = resolvedStatusId;
                existingSignal.ResolvedAt = now;
                existingSignal.Explanation = "Achievement no longer meets the criteria for ownership concerns (either closed or too recent).";
                // Evidence cleanup is awaited before the save, so the status change and the
                // explanation are written after it.
                await RemoveObsoleteEvidenceAsync(existingSignal.Id, cancellationToken);
                await Db.SaveChangesAsync(cancellationToken);
                base.Log.Info($"Signal resolved (ineligible): achId={achId}, type=OwnershipAndAccountability, signalId={existingSignal.Id}");
            }
        }

        /// <summary>
        /// Returns the stored AI explanation unless force is set or none exists; otherwise it
        /// generates one, saves it on the signal and returns it together with the prompt used.
        /// </summary>
        public async Task<SignalExplanationModel> GenerateSignalSmartExplanationAsync(int signalId, bool force = false, CancellationToken cancellationToken = default)
        {

            var signal = await Db.Set<CORSignal>()
                .AsNoTracking()
                .Include(s => s.Type)
                .Include(s => s.Evidence)
                .ThenInclude(e => e.Type)
                .FirstOrDefaultAsync(s => s.Id == signalId, cancellationToken);

            if (signal is null)
                throw new InvalidOperationException($"Signal not found: {signalId}");

            // A non-blank stored explanation acts as a cache, and this check comes before the AI
            // service check, so cached text is still returned when no AI worker is configured.
            if (!force && !string.IsNullOrWhiteSpace(signal.SmartExplanation))
            {
                return new SignalExplanationModel
                {
                    SignalId = signal.Id,
                    Explanation = signal.SmartExplanation!,
                    Context = signal.SmartContext
                };
            }

            if (_workerAIService is null)
                throw new InvalidOperationException("AI worker service is not available. Cannot generate smart explanation for signal " + signalId);

            var prompt = BuildSmartExplanationPrompt(signal);
            var completion = await _workerAIService.GenerateCompletionAsync(prompt, maxTokens: SmartExplanationMaxTokens, cancellationToken: cancellationToken);

            // The first read was AsNoTracking, so the signal is loaded again as a tracked entity
            // to persist the completion; it can have vanished while the AI call ran.
            var trackedSignal = await Db.Set<CORSignal>()
                .FirstOrDefaultAsync(s => s.Id == signalId, cancellationToken);

            if (trackedSignal is null)
                throw new InvalidOperationException($"Signal not found after generation: {signalId}");

            trackedSignal.SmartExplanation = completion;
            // The full prompt is kept as the context, so a later cached read returns exactly what
            // produced the explanation.
            trackedSignal.SmartContext = prompt;
            await Db.SaveChangesAsync(cancellationToken);

            return new SignalExplanationModel
            {
                SignalId = signalId,
                Explanation = completion,
                Context = prompt
            };
        }

        private string BuildSmartExplanationPrompt(CORSignal signal)
        {
            var template = ReadPromptTemplate("SignalSmartExplanationPrompt");

            var signalType = signal.Type?.Title ?? "Unknown";
            var signalDescription = signal.Type?.Description ?? "No description available.";
            var signalExplanation = signal.Explanation ?? "No trigger information available.";
            var evidenceList = BuildEvidenceList(signal.Evidence);
            var additionalContext = BuildAdditionalContext(signal);

            // Each placeholder is replaced literally in sequence, and any missing signal part has
            // already been given fallback text, so no placeholder is filled with null.
            return template
                .Replace("{signalType}", signalType)
                .Replace("{signalDescription}", signalDescription)
                .Replace("{signalExplanation}", signalExplanation)
                .Replace("{evidenceList}", evidenceList)
                .Replace("{additionalContext}", additionalContext);
        }

        private static string BuildEvidenceList(ICollection<SignalEvidence>? evidence)
        {
            // Both a null and an empty evidence collection give the same fallback line.
            if (evidence is null || evidence.Count == 0)
                return "No supporting records available.";

            var sb = new StringBuilder();
            foreach (var item in evidence)
            {
                var evidenceType = item.Type?.Title ?? "Unknown";
                var reason = item.Reason ?? "No reason provided.";
                // Each item becomes one line such as "- [Type]: reason", with "Unknown" or a
                // default reason filling missing parts.
                sb.AppendLine($"- [{evidenceType}]: {reason}");
            }

            // TrimEnd drops the newline left by the last AppendLine so that the block fits cleanly
            // into the template.
            return sb.ToString().TrimEnd();
        }

        private static string BuildAdditionalContext(CORSignal signal)
        {
            var sb = new StringBuilder();
            // DetectedAt is formatted as stored and only labelled UTC; no time-zone conversion
            // happens.
            sb.AppendLine($"- Detected At: {signal.DetectedAt:yyyy-MM-dd HH:mm} UTC");

            if (signal.Confidence.HasValue)
                sb.AppendLine($"- Confidence Score: {signal.Confidence.Value:F2}");

            // A signal with no ResolvedAt is described as active, whatever its status id says.
            if (signal.ResolvedAt.HasValue)
                sb.AppendLine($"- Resolved At: {signal.ResolvedAt.Value:yyyy-MM-dd HH:mm} UTC");
            else
                sb.AppendLine("- Status: Active (unresolved)");

            // Age is whole days rounded down: a signal detected 2.9 days ago shows 2 days.
            sb.AppendLine($"- Signal Age: {Math.Floor((DateTime.UtcNow - signal.DetectedAt).TotalDays)} days as of {DateTime.UtcNow:yyyy-MM-dd} UTC");
            return sb.ToString().TrimEnd();
        }



        /// <summary>
        /// Minimal achievement data needed for staleness evaluation.
        /// Fetches only essential fields instead of loading the entire entity.
        /// </summary>
        internal class AchievementData
        {
            public int Id { get; set; }
            public string Title { get; set; } = string.Empty;
            public string? Description { get; set; }
        }

        /// <summary>
        /// Root response structure: explanation + commitments with full narratives.
        /// </summary>
        private class AIExtractionResponse
        {
            /// <summary>
            /// The JSON property names are matched exactly. When "Commitments" is absent, the
            /// initializer leaves an empty list rather than null.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("Explanation")]
            public string? Explanation { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("Commitments")]
            public List<ExtractedCommitment> Commitments { get; set; } = [];
        }

        /// <summary>
        /// Single extracted commitment with optional context metadata.
        /// </summary>
        private class ExtractedCommitment
        {
            [System.Text.Json.Serialization.JsonPropertyName("Type")]
            public string? Type { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("CommitmentText")]
            public string CommitmentText { get; set; } = string.Empty;

            [System.Text.Json.Serialization.JsonPropertyName("Stakeholders")]
            public string[]? Stakeholders { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("SourceSection")]
            public string? SourceSection { get; set; }
        }

        /// <summary>
        /// Transient DTO for materializing commitments from JSON.
        /// This is an intermediate representation used during signal evaluation, not persisted.
        /// </summary>
        internal class CommitmentDto
        {
            public int SourceId { get; set; }
            public string Text { get; set; } = string.Empty;
            public string? Type { get; set; }
            public string? ExtractedFrom { get; set; }
            public DateTime ExtractedAt { get; set; }
        }

        /// <summary>
        /// Result of evaluating an achievement for commitment violations.
        /// </summary>
        internal class EvaluationResult
        {
            /// <summary>
            /// Number of violations detected (0 if achievement is compliant).
            /// </summary>
            public int ViolationCount { get; set; }

            /// <summary>
            /// Whether a new signal should be created (true) or existing signal updated (false).
            /// </summary>
            public bool SignalCreated { get; set; }

            /// <summary>
            /// Whether an existing signal should be resolved (true).
            /// </summary>
            public bool SignalResolved { get; set; }

            /// <summary>
            /// Whether a signal was updated (created new, resolved existing, or updated evidence).
            /// </summary>
            public bool SignalUpdated { get; set; }
        }

        #endregion
    }
}
