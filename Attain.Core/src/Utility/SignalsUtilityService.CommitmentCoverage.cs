using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Contract.Services;
using Attain.Storage;
using Attain.Storage.Entities;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using static Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions;

namespace Attain.Core.Utility
{
	/// <summary>
	/// Utility service for Source Signals utilities.
	/// </summary>
	public partial class SignalsUtilityService: UtilityService, ISignalsUtilityService
	{
#if false // repeats AIExtractionResponse of SignalsUtilityService.OwnershipAndExplanations.cs
		/// <summary>
		/// AI extraction response model for deserialization
		/// </summary>
		private record AIExtractionResponse(List<ExtractedCommitment>? Commitments, string? Explanation);
#endif

		/// <summary>
		/// Parses AI model JSON response into ExtractedCommitment list.
		/// Pure JSON parsing — no keyword classification. Logs Explanation when present.
		/// </summary>
		private static List<ExtractedCommitment> ParseAIExtractionResponse(string? aiResponse, int sourceId, List<string> logBuffer)
		{
			if (string.IsNullOrWhiteSpace(aiResponse))
				return new List<ExtractedCommitment>();

			var response = JsonSerializer.Deserialize<AIExtractionResponse>(aiResponse,
				new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

			if (response?.Commitments == null || response.Commitments.Count == 0)
			{
				if (!string.IsNullOrWhiteSpace(response?.Explanation))
					logBuffer.Add($"Source {sourceId}: {response.Explanation}");
				return new List<ExtractedCommitment>();
			}

			return response.Commitments;
		}

		/// <summary>
		/// Fallback extractor when AI is unavailable. Operates on raw document text,
		/// splits into sentences post-extraction, and classifies commitment type from sentence-level cues.
		/// Every sentence is subject to classification regardless.
		/// </summary>
		private static List<ExtractedCommitment> ExtractCommitmentsUsingKeywordFallback(string sourceText)
		{
			if (string.IsNullOrWhiteSpace(sourceText))
				return new List<ExtractedCommitment>();

			var candidates = sourceText.Split(new[] { '\r', '\n', '.', ';', '!', '?' }, StringSplitOptions.RemoveEmptyEntries);

			var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var commitments = new List<ExtractedCommitment>();

			foreach (var candidate in candidates)
			{
				var statement = NormalizeWhitespace(candidate);
				if (statement.Length < 20)
					continue;

				if (!TryClassifyCommitmentType(statement, out var type))
					continue;

				if (!seen.Add(statement))
					continue;

				commitments.Add(new ExtractedCommitment
				{
					CommitmentText = statement,
					Type = type,
					Stakeholders = new[] { "Organization" },
					SourceSection = null
				});
			}

			return commitments;
		}

		/// <summary>
		/// Determines whether a sentence contains any commitment-type keyword cues.
		/// Used for batching decisions (document-level) rather than extraction-gate decisions.
		/// </summary>
		private static bool ContainsCommitmentCue(string? sourceText)
		{
			if (string.IsNullOrWhiteSpace(sourceText))
				return false;

			// Delegate to the unified keyword classifier — avoids duplication and
			// ensures this method tracks the same cues as TryClassifyCommitmentType.
			return TryClassifyCommitmentType(sourceText, out _);
		}

		/// <summary>
		/// Applies keyword heuristics to classify a sentence into one of the CommitmentType values.
		/// </summary>
		private static bool TryClassifyCommitmentType(string statement, out string commitmentType)
		{
			static bool ContainsAny(string text, string[] candidates) =>
				candidates.Any(c => text.Contains(c, StringComparison.OrdinalIgnoreCase));

			if (ContainsAny(statement, new[] { "must", "required", "shall", "mandatory" })
				&& !ContainsAny(statement, new[] { "is required to" }))
			{
				commitmentType = "Mandatory";
				return true;
			}

			if (ContainsAny(statement, new[] { "is required to", "commits to", "commit to", "will " }))
			{
				commitmentType = "Policy";
				return true;
			}

			if (ContainsAny(statement, new[] { "comply with", "adhere to", "meet standard", "meets standard" }))
			{
				commitmentType = "Standard";
				return true;
			}

			if (ContainsAny(statement, new[] { "achieve by", "reach by", "complete by", "deadline", "target date" }))
			{
				commitmentType = "Goal";
				return true;
			}

			if (ContainsAny(statement, new[] { "response time", "availability", "uptime" })
				|| Regex.IsMatch(statement, @"\bsla\b", RegexOptions.IgnoreCase))
			{
				commitmentType = "ServiceLevel";
				return true;
			}

			if (ContainsAny(statement, new[] { "responsible for", "accountable for", "duty to", "obligation" }))
			{
				commitmentType = "Obligation";
				return true;
			}

			if (ContainsAny(statement, new[] { "should", "ought to", "pledge", "undertake", "agree to" }))
			{
				commitmentType = "Other";
				return true;
			}

			commitmentType = string.Empty;
			return false;
		}

		private static string NormalizeWhitespace(string text)
		{
			return string.Join(' ', text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>
		/// Builds the AI prompt used to extract commitments from a source document.
		/// </summary>
		private static string BuildCommitmentExtractionPrompt(string sourceText, string sourceTitle)
		{
			return "You are an expert analyst extracting commitments and obligations from organizational documents.\r\n\r\n" +
				$"**DOCUMENT:** {sourceTitle}\r\n\r\n" +
				"**YOUR TASK:**\r\n" +
				"Extract ALL commitments, obligations, requirements, and binding statements from this document.\r\n\r\n" +
				"**WHAT TO EXTRACT - Be INCLUSIVE, not restrictive:**\r\n\r\n" +
				"**PRIMARY CATEGORIES:**\r\n" +
				"1. MANDATORY actions (must, required, shall, mandatory)\r\n" +
				"2. POLICY requirements (will, is required to, commits to)\r\n" +
				"3. COMPLIANCE standards (comply with, adhere to, meet standards)\r\n" +
				"4. GOALS with deadlines (achieve by, reach by, complete by)\r\n" +
				"5. SERVICE LEVELS (response time, availability, SLA)\r\n" +
				"6. OBLIGATIONS (responsible for, accountable for, duty to)\r\n\r\n" +
				"**ALSO EXTRACT (catch-all):**\r\n" +
				"- Any statement creating an expectation or promise\r\n" +
				"- Any statement with a deadline or target date\r\n" +
				"- Any statement assigning responsibility\r\n" +
				"- Any \"should\" or \"ought to\" statements\r\n" +
				"- Any pledge or declaration of intent\r\n" +
				"- Any standard or benchmark to be met\r\n\r\n" +
				"**WHEN IN DOUBT: INCLUDE IT**\r\n" +
				"Better to extract too much than miss important commitments.\r\n" +
				"Err on the side of inclusion.\r\n\r\n" +
				"**DOCUMENT TEXT:**\r\n" +
				$"{sourceText}\r\n\r\n" +
				"**OUTPUT (JSON only, no markdown):**\r\n" +
				"{\r\n" +
				"  \"Commitments\": [\r\n" +
				"    {\r\n" +
				"      \"CommitmentText\": \"Exact text from document\",\r\n" +
				"      \"Type\": \"Mandatory|Policy|Standard|Goal|ServiceLevel|Obligation|Other\",\r\n" +
				"      \"Stakeholders\": [\"Who is responsible (if mentioned)\"],\r\n" +
				"      \"SourceSection\": \"Page/section if identifiable\"\r\n" +
				"    }\r\n" +
				"  ],\r\n" +
				"  \"Explanation\": \"Optional note if document is purely informational\"\r\n" +
				"}\r\n\r\n" +
				"**IMPORTANT:**\r\n" +
				"- Extract FULL commitment text (don't truncate)\r\n" +
				"- One commitment per entry\r\n" +
				"- If unsure about Type, use \"Other\"\r\n" +
				"- If no stakeholder mentioned, use [\"Organization\"]\r\n" +
				"- Include ALL commitments, even minor ones\r\n" +
				"- Return ONLY valid JSON, no additional text\r\n\r\n" +
				"Extract now:";
		}

		/// <summary>
		/// Evaluates coverage violations for a set of commitments against active achievements.
		/// </summary>
		/// <param name="commitments">Extracted commitments for the source.</param>
		/// <param name="activeAchievements">Currently active achievements.</param>
		/// <param name="achievementEmbeddings">Pre-computed embeddings (or empty when keyword mode).</param>
		/// <param name="useSemanticSimilarity">Whether to use AI semantic embeddings.</param>
		/// <param name="sourceId">Source id for logging.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>List of coverage violation tuples.</returns>
		private async Task<List<(string Table, string Reason, int? RowId)>> EvaluateCoverageViolationsAsync(
			List<CommitmentDto> commitments,
			List<AchievementData> activeAchievements,
			Dictionary<int, float[]> achievementEmbeddings,
			bool useSemanticSimilarity,
			int sourceId,
			CancellationToken cancellationToken)
		{
			var violations = new List<(string Table, string Reason, int? RowId)>();

			if (commitments == null || commitments.Count == 0)
				return violations;

			if (activeAchievements == null)
			{
				// Treat a null achievement list as an empty list (no coverage available)
				// rather than silently reporting zero violations.
				Log.Warning($"Source {sourceId}: activeAchievements was null; treating as no coverage available.");
				activeAchievements = new List<AchievementData>();
			}

			var threshold = SemanticSimilarityThreshold;

			foreach (var commitment in commitments)
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Validate commitment before comparison
				if (commitment == null)
				{
					Log.Warning($"Source {sourceId}: commitments contained a null element; skipping.");
					continue;
				}

				if (string.IsNullOrWhiteSpace(commitment.Text))
				{
					Log.Warning($"Source {sourceId}: commitment text was empty/null (Type={commitment.Type ?? "Unknown"}, ExtractedFrom={commitment.ExtractedFrom ?? "Unknown"}); skipping.");
					continue;
				}

				double maxSimilarity;
				AchievementData? bestMatch;

				if (useSemanticSimilarity && achievementEmbeddings != null)
				{
					(maxSimilarity, bestMatch) = await CalculateSemanticSimilarityWithBestMatchAsync(commitment.Text, activeAchievements, achievementEmbeddings, cancellationToken);
				}
				else
				{
					(maxSimilarity, bestMatch) = CalculateKeywordSimilarityWithBestMatch(commitment.Text, activeAchievements);
				}

				if (maxSimilarity < threshold)
				{
					// Truncate to 200 characters for display
					var truncatedText = commitment.Text.Length > 200
						? commitment.Text.Substring(0, 200) + "..."
						: commitment.Text;

					var bestMatchInfo = bestMatch == null
						? $"Best match score: {maxSimilarity:F2}"
						: $"Best match: '{bestMatch.Title}' (Score: {maxSimilarity:F2})";

					var reason = $"Commitment: '{truncatedText}'\n\n{bestMatchInfo}\n" +
								 $"Threshold: {threshold:F2}\n" +
								 $"Mode: {(useSemanticSimilarity ? "AI Semantic" : "Keyword")}";

					violations.Add(("unmapped-commitment", reason, bestMatch?.Id));
				}
			}

			return violations;
		}

		/// <summary>
		/// Calculates similarity and returns best matching achievement
		/// </summary>
		internal (double Score, AchievementData? BestMatch) CalculateKeywordSimilarityWithBestMatch(string commitmentText, List<AchievementData> achievements)
		{
			if (string.IsNullOrWhiteSpace(commitmentText))
				return (0, null);

			char[] Separators() => new[] { ' ', ',', '.', ';', ':', '\r', '\n', '(', ')', '[', ']', '{', '}' };

			var commitmentKeywords = new HashSet<string>(
				commitmentText
					.ToLowerInvariant()
					.Split(Separators(), StringSplitOptions.RemoveEmptyEntries)
					.Where(w => w.Length > 3)
					.Distinct());

			double maxSimilarity = 0;
			AchievementData? bestMatch = null;

			foreach (var achievement in achievements)
			{
				var achievementText = (achievement.Title + " " + achievement.Description).ToLowerInvariant();

				var achievementKeywords = new HashSet<string>(
					achievementText
						.Split(Separators(), StringSplitOptions.RemoveEmptyEntries)
						.Where(w => w.Length > 3));

				var intersection = commitmentKeywords.Intersect(achievementKeywords).Count();
				var union = commitmentKeywords.Union(achievementKeywords).Count();
				var similarity = union > 0 ? (double)intersection / union : 0;

				if (similarity > maxSimilarity)
				{
					maxSimilarity = similarity;
					bestMatch = achievement;
				}
			}

			return (maxSimilarity, bestMatch);
		}

		/// <summary>
		/// Calculates cosine similarity between two embedding vectors
		/// </summary>
		internal double CalculateCosineSimilarity(float[] vec1, float[] vec2)
		{
			if (vec1 == null)
				throw new ArgumentNullException(nameof(vec1), "Embedding vector cannot be null.");
			if (vec2 == null)
				throw new ArgumentNullException(nameof(vec2), "Embedding vector cannot be null.");
			if (vec1.Length != vec2.Length)
				throw new ArgumentException($"Vector dimensions must match (vec1: {vec1.Length}, vec2: {vec2.Length})");

			double dotProduct = 0;
			double magnitude1 = 0;
			double magnitude2 = 0;

			for (int i = 0; i < vec1.Length; i++)
			{
				dotProduct += vec1[i] * vec2[i];
				magnitude1 += vec1[i] * vec1[i];
				magnitude2 += vec2[i] * vec2[i];
			}

			if (magnitude1 == 0 || magnitude2 == 0)
				return 0;

			return dotProduct / (Math.Sqrt(magnitude1) * Math.Sqrt(magnitude2));
		}

		/// <summary>
		/// High-performance semantic similarity using pre-computed achievement embeddings.
		/// Generates commitment embedding once, compares to cached achievement embeddings.
		/// Falls back to keyword similarity when AI is unavailable.
		/// </summary>
		private async Task<(double Score, AchievementData? BestMatch)> CalculateSemanticSimilarityWithBestMatchAsync(string commitmentText, List<AchievementData> achievements, Dictionary<int, float[]> achievementEmbeddings, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (string.IsNullOrWhiteSpace(commitmentText))
				return (0, null);

			if (achievementEmbeddings.Count == 0 || _workerAIService == null)
			{
				var (s, m) = CalculateKeywordSimilarityWithBestMatch(commitmentText, achievements);
				return (s, m);
			}

			try
			{
				var commitmentEmbedding = await _workerAIService.GenerateEmbeddingAsync(commitmentText);

				double maxSimilarity = 0;
				AchievementData? bestMatch = null;

				foreach (var achievement in achievements)
				{
					if (achievementEmbeddings.TryGetValue(achievement.Id, out var achievementEmbedding))
					{
						var similarity = CalculateCosineSimilarity(commitmentEmbedding, achievementEmbedding);

						if (similarity > maxSimilarity)
						{
							maxSimilarity = similarity;
							bestMatch = achievement;
						}
					}
				}

				return (maxSimilarity, bestMatch);
			}
			catch (Exception ex)
			{
				Log.Warning($"MissingCoverage: AI embedding comparison failed, falling back to keyword: {ex.Message}");
				return CalculateKeywordSimilarityWithBestMatch(commitmentText, achievements);
			}
		}

		/// <summary>
		/// Pre-computes AI embeddings for all active achievements to avoid N+1 database queries
		/// </summary>
		internal async Task<Dictionary<int, float[]>> PrecomputeAchievementEmbeddingsAsync(List<AchievementData> achievements, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			var embeddings = new Dictionary<int, float[]>();
			if (_workerAIService == null)
			{
				// Without AI service the coverage rule will fall back to keyword matching.
				// Log this explicitly so operators know semantic coverage checks are degraded.
				Log.Warning($"MissingCoverage: AI service not available — using keyword fallback. Active achievements: {achievements.Count}.");
				return embeddings;
			}

			int processed = 0;
			foreach (var achievement in achievements)
			{
				cancellationToken.ThrowIfCancellationRequested();
				processed++;

				try
				{
					var achievementText = (achievement.Title + " " + achievement.Description).Trim();
					if (string.IsNullOrWhiteSpace(achievementText))
						continue;

					var embedding = await _workerAIService.GenerateEmbeddingAsync(achievementText);
					embeddings[achievement.Id] = embedding;
				}
				catch (Exception ex)
				{
					Log.Warning($"MissingCoverage: Failed to generate embedding for achievement {achievement.Id}: {ex.Message}");
				}

				if (processed % 50 == 0)
					Log.Info($"MissingCoverage: Embedding progress: {processed}/{achievements.Count}");
			}

			Log.Info($"MissingCoverage: Pre-computed {embeddings.Count}/{achievements.Count} achievement embeddings.");
			return embeddings;
		}

		/// <summary>
		/// Upserts evidence rows for a coverage signal.
		/// Always adds/updates the source accepted date (source-accepted-at) and source authority rank (source-authority-level)
		/// evidence rows, in addition to the coverage violation reasons from violations input.
		/// </summary>
		private void UpsertCoverageEvidence(
			CORSignal signal,
			List<(string Table, string Reason, int? RowId)> violations,
			int sourceId,
			DateTime? acceptedAt,
			int authorityRank)
		{
			if (signal == null)
				return;

			var combined = violations.ToList();
			combined.Add(("source-accepted-at", $"Source accepted at: {acceptedAt?.ToString("yyyy-MM-dd HH:mm:ss") ?? "Unknown"}", null));
			combined.Add(("source-authority-level", $"Authority Rank: {authorityRank}", null));

			// Single DB round-trip for all evidence type IDs.
			var typeRefs = combined.Select(v => v.Table).Distinct().ToArray();
			var evidenceTypes = Db.Set<REFEvidenceType>()
				.AsNoTracking()
				.Where(t => typeRefs.Contains(t.InternalRef))
				.Select(t => new { t.InternalRef, t.Id })
				.ToList()
				.ToDictionary(t => t.InternalRef, t => t.Id);

			var existingEvidence = Db.Set<SignalEvidence>()
				.Where(e => e.SignalId == signal.Id)
				.ToList();

			// Remove evidence rows whose reason is no longer among the current entries.
			// Dedup-key is by Reason string per (SignalId, TypeId) since commitments are free-form strings.
			var currentReasons = new HashSet<string>(combined.Select(v => v.Reason), StringComparer.Ordinal);
			var obsolete = existingEvidence
				.Where(e => !currentReasons.Contains(e.Reason ?? string.Empty))
				.ToList();

			if (obsolete.Count > 0)
			{
				Db.Set<SignalEvidence>().RemoveRange(obsolete);
				Log.Info($"Removed {obsolete.Count} obsolete evidence record(s) for signal {signal.Id}.");
			}

			foreach (var (typ, reason, rowId) in combined)
			{
				if (!evidenceTypes.TryGetValue(typ, out var typeId))
					continue;

				var existing = existingEvidence.FirstOrDefault(e => e.TypeId == typeId
					&& string.Equals(e.Reason, reason, StringComparison.Ordinal));

				if (existing == null)
				{
					// Unmapped commitments link to their best matching achievement when one exists;
					// all other rows reference the source.
					var isMetricSignal = typ == "unmapped-commitment";

					Db.Set<SignalEvidence>().Add(new SignalEvidence
					{
						SignalId = signal.Id,
						TypeId = typeId,
						RefTable = isMetricSignal && rowId.HasValue ? "CORAch" : "SOUSource",
						RefId = isMetricSignal && rowId.HasValue ? rowId.Value : sourceId,
						Reason = reason
					});
				}
				else if (typ == "unmapped-commitment" && rowId.HasValue)
				{
					// Keep link to best matching achievement up-to-date (also safe to repeat).
					existing.RefTable = "CORAch";
					existing.RefId = rowId.Value;
				}
			}
		}

		/// <summary>
		/// Builds a human-readable explanation for missing coverage signals
		/// Notes: by the time This runs, `violations` only contains unmapped-commitment rows.
		/// So don't branch on stale table names.
		/// </summary>
		private string BuildMissingCoverageExplanation(List<(string Table, string Reason, int? RowId)> violations, string sourceTitle)
		{
			// Violations only contain unmapped-commitment rows at this point
			var commitCount = violations.Count(v => v.Table == "unmapped-commitment");

			if (commitCount == 0)
				return "Coverage gaps detected. Review evidence for details.";

			return $"This source ('{sourceTitle}') contains {commitCount} commitment{(commitCount > 1 ? "s" : "")} " +
				   $"that are not sufficiently covered by any active achievement. " +
				   $"These commitments represent obligations or requirements from an accepted authoritative source that should be reflected in your organization's goals and initiatives. " +
		           $"Action needed: Review the uncovered commitments and either create new achievements to address them or link existing achievements if coverage already exists.";
		}

		/// <summary>
		/// Loads all active achievements with only the fields needed for coverage evaluation,
		/// using id+title+description projection to avoid hydrating the full entity graph.
		/// </summary>
		internal List<AchievementData> LoadActiveAchievements()
		{
			return Db.Set<CORAch>()
				.AsNoTracking()
				.Include(a => a.Status)
				.Where(a => a.Status != null && a.Status.Open)
				.Select(a => new AchievementData { Id = a.Id, Title = a.Title, Description = a.Description })
				.ToList();
		}
	}
}
