/*
 * Serves signal data and a text similarity check through ISignalsUtilityService.
 * TestSemanticSimilarityAsync reads the deployment, endpoint and threshold settings, compares two
 * texts by token-frequency vectors, and reports the score, its band and whether the score falls
 * below the threshold. GetAllSignalsAsync and GetSignalById load signals with their type, status,
 * evidence and links and map them to item models. The list call also filters by achievement
 * access, masks evidence reasons for inaccessible achievements and fills in source titles. All
 * queries go through one context that the constructor creates and the instance keeps.
 */
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Contract.Services;
using Attain.Module.Sources.Contract.Services;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Utility;

[ServiceExport(typeof(ISignalsUtilityService), typeof(IUtilityService))]
public partial class SignalsUtilityService : UtilityService, ISignalsUtilityService
{
	#region fields
	protected const int DefaultBatchSize = 200;
	private int? _ageThresholdDaysCache;
	private readonly IWorkerAIService? _workerAIService;
	private readonly IWorkingSetAssemblyService? _workingSetAssemblyService;
	private readonly AttainDbContext _db;
	protected AttainDbContext Db => _db;
	/// <summary>
	/// Read from settings on first use and cached for the life of the instance. A missing setting
	/// gives 0, which is cached as well, so later changes to the setting are not seen here.
	/// </summary>
	protected int AgeThresholdDays => _ageThresholdDaysCache ??= Db.Set<REFSetting>().GetSetting<int?>(x => x.SignalAgeThresholdDays) ?? 0;
	#endregion fields

	public SignalsUtilityService(
		CoreDependencies coreDependencies,
		IWorkerAIService? workerAIService = null,
		IWorkingSetAssemblyService? workingSetAssemblyService = null) : base(coreDependencies)
	{
		_db = _asyncDbFactory.CreateDbContext();
		_workerAIService = workerAIService;
		_workingSetAssemblyService = workingSetAssemblyService;
	}

	public async Task<SemanticSimilarityTestResult> TestSemanticSimilarityAsync(
		string text1,
		string text2,
		string? deploymentName = null,
		CancellationToken cancellationToken = default)
	{
		var result = new SemanticSimilarityTestResult
		{
			Text1 = text1,
			Text2 = text2,
			TestedAt = DateTime.UtcNow
		};

		// Validation throws inside the try, so bad input returns a result with Success false and
		// an ErrorMessage such as "ArgumentException: The first text phrase...". Only cancellation
		// escapes as an exception.
		try
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (string.IsNullOrWhiteSpace(text1))
			{
				throw new ArgumentException("The first text phrase cannot be null or whitespace.", nameof(text1));
			}

			if (string.IsNullOrWhiteSpace(text2))
			{
				throw new ArgumentException("The second text phrase cannot be null or whitespace.", nameof(text2));
			}
			var deploymentFromSettings = await Db.Set<REFSetting>()
				.AsNoTracking()
				.Where(s => s.InternalRef == UtilityService.Refs.AiModuleEmbeddingDeployment)
				.Select(s => s.Value)
				.FirstOrDefaultAsync(cancellationToken);

			var endpointFromSettings = await Db.Set<REFSetting>()
				.AsNoTracking()
				.Where(s => s.InternalRef == "ref*ai-module-endpoint")
				.Select(s => s.Value)
				.FirstOrDefaultAsync(cancellationToken);

			var thresholdValue = await Db.Set<REFSetting>()
				.AsNoTracking()
				.Where(s => s.InternalRef == "signal*semantic-similarity-threshold")
				.Select(s => s.Value)
				.FirstOrDefaultAsync(cancellationToken);

			// An explicit deploymentName comes first, then the stored deployment, then the label
			// "keyword-fallback". The value is only reported; the score below is computed locally
			// in every case.
			result.ModelDeployment = !string.IsNullOrWhiteSpace(deploymentName)
				? deploymentName!
				: !string.IsNullOrWhiteSpace(deploymentFromSettings)
					? deploymentFromSettings!
					: "keyword-fallback";
			result.Endpoint = endpointFromSettings;

			var currentThreshold = 0.75;

			// The setting must parse with invariant culture into the range (0, 1]. "0.8" gives
			// 0.8, while "0,8", "0" or "1.5" keep 0.75 and add a warning.
			if (!string.IsNullOrWhiteSpace(thresholdValue))
			{
				if (double.TryParse(thresholdValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var configuredThreshold)
					&& configuredThreshold > 0d
					&& configuredThreshold <= 1d)
				{
					currentThreshold = configuredThreshold;
				}
				else
				{
					result.Warnings.Add($"Invalid semantic-threshold setting value '{thresholdValue}'. Fallback threshold 0.75 was used.");
				}
			}
			else
			{
				result.Warnings.Add("Semantic-threshold setting not found. Fallback threshold 0.75 was used.");
			}

			var embedding1Stopwatch = Stopwatch.StartNew();
			var embedding1 = Tokenize(text1);
			embedding1Stopwatch.Stop();

			var embedding2Stopwatch = Stopwatch.StartNew();
			var embedding2 = Tokenize(text2);
			embedding2Stopwatch.Stop();

			// The union of both token sets, sorted ordinally, so both vectors are built against
			// one shared, stable token order.
			var orderedFeatureSpace = embedding1.Keys
				.Union(embedding2.Keys, StringComparer.Ordinal)
				.OrderBy(t => t, StringComparer.Ordinal)
				.ToList();

			var vector1 = BuildVector(embedding1, orderedFeatureSpace);
			var vector2 = BuildVector(embedding2, orderedFeatureSpace);

			result.Embedding1GenerationTimeMs = embedding1Stopwatch.Elapsed.TotalMilliseconds;
			result.Embedding2GenerationTimeMs = embedding2Stopwatch.Elapsed.TotalMilliseconds;
			result.Embedding1Length = vector1.Length;
			result.Embedding2Length = vector2.Length;
			result.Embedding1Norm = CalculateVectorNorm(vector1);
			result.Embedding2Norm = CalculateVectorNorm(vector2);
			result.Embedding1Sample = FormatVectorSample(vector1);
			result.Embedding2Sample = FormatVectorSample(vector2);

			// An empty feature space means neither text produced tokens. The similarity is still
			// computed and reported, with a warning.
			if (orderedFeatureSpace.Count == 0)
			{
				result.Warnings.Add("Both inputs tokenized to empty vectors after normalization.");
			}

			result.CosineSimilarity = CalculateCosineSimilarity(vector1, vector2);
			// These bands are fixed and separate from the configured threshold: 0.9 is STRONG, 0.8
			// MODERATE, 0.7 WEAK and 0.5 NOISE.
			result.SimilarityCategory = result.CosineSimilarity switch
			{
				>= 0.85 => "STRONG (lexically very similar)",
				>= 0.75 => "MODERATE (some lexical overlap)",
				>= 0.65 => "WEAK (minimal lexical overlap)",
				_ => "NOISE (unrelated)"
			};
			result.CurrentThreshold = currentThreshold;
			// A signal fires when the texts are less similar than the threshold. With a threshold
			// of 0.75, a score of 0.7 triggers and 0.8 does not.
			result.WouldTriggerSignal = result.CosineSimilarity < currentThreshold;
			result.Success = true;
			result.Warnings.Add("AI embedding service was not used; similarity is computed from deterministic token-frequency vectors.");
		}
		catch (OperationCanceledException)
		{
			// Rethrown so callers see the cancellation itself; the general catch below would
			// otherwise turn it into a failed result.
			throw;
		}
		catch (Exception ex)
		{
			result.Success = false;
			result.ErrorMessage = $"{ex.GetType().Name}: {ex.Message}";
			Log.Error(ex, "Error testing semantic similarity.");
		}

		return result;
	}

	public async Task<IList<SignalItemModel>> GetAllSignalsAsync(CancellationToken cancellationToken = default)
	{
		// Signal ids returned by the achievement access check. They are consulted only for signals
		// that have no source links.
		var accessibleAchSignalIds = Utility.Security.AchUniqueSignals(null, false);

		// Loads every signal with its related rows, untracked and newest first. Filtering happens
		// in memory afterwards, so each call reads the whole table.
		var allSignals = await Db.Set<CORSignal>()
			.AsNoTracking()
			.Include(s => s.Type)
			.Include(s => s.Status)
			.Include(s => s.Evidence)
			.ThenInclude(e => e.Type)
			.Include(s => s.AchievementLinks)
			.ThenInclude(l => l.Ach)
			.Include(s => s.SourceLinks)
			.OrderByDescending(s => s.DetectedAt)
			.ToListAsync(cancellationToken);

		if (allSignals.Count == 0) return new List<SignalItemModel>();

		// A signal is kept if it has any source link, or if it has achievement links and its id
		// passed the access check. A signal with neither kind of link is dropped.
		var filtered = allSignals
			.Where(s => (s.SourceLinks != null && s.SourceLinks.Count > 0) ||
						 (s.AchievementLinks != null && s.AchievementLinks.Count > 0 && accessibleAchSignalIds.Contains(s.Id)))
			.ToList();

		var sourceIds = filtered
			.Where(s => s.SourceLinks != null && s.SourceLinks.Count > 0)
			.SelectMany(s => s.SourceLinks!.Select(sl => sl.SourceId))
			.Distinct()
			.ToList();

		// Stays null when there are no source ids or no assembly service, and becomes empty on
		// failure. In both cases the title lookup below finds nothing, and the call still
		// succeeds.
		IDictionary<int, string>? sourceTitles = null;
		if (sourceIds.Count > 0 && _workingSetAssemblyService != null)
		{
			try
			{
				sourceTitles = await _workingSetAssemblyService.GetSourceTitlesAsync(sourceIds, cancellationToken);
			}
			catch (Exception ex)
			{
				sourceTitles = new Dictionary<int, string>();
				Log.Warning($"Failed to load source titles: {ex.Message}");
			}
		}

		// Collects the achievement ids that evidence refers to (RefTable "CORAch", matched
		// case-insensitively, with a positive RefId), so access is checked once for all signals.
		var allEvidenceAchIds = new HashSet<int>();
		foreach (var signal in filtered)
		{
			if (signal.Evidence != null)
			{
				foreach (var ev in signal.Evidence)
				{
					if (string.Equals(ev.RefTable, "CORAch", StringComparison.OrdinalIgnoreCase) && ev.RefId > 0)
						allEvidenceAchIds.Add(ev.RefId);
				}
			}
		}

		// Starts empty, so if the access check throws, every evidence reason that refers to an
		// achievement is masked.
		var accessibleEvidenceAchIds = new HashSet<int>();
		if (allEvidenceAchIds.Count > 0)
		{
			try
			{
				accessibleEvidenceAchIds = new HashSet<int>(
					Utility.Security.AchUniqueProperties(nameof(CORAch.Id), null, false)
						.Where(id => id.HasValue).Select(id => id!.Value)
						.Where(id => allEvidenceAchIds.Contains(id)));
			}
			catch (Exception ex)
			{
				Log.Warning($"Failed to check achievement access for evidence: {ex.Message}");
			}
		}

		var result = new List<SignalItemModel>(filtered.Count);
		foreach (var signal in filtered)
		{
			cancellationToken.ThrowIfCancellationRequested();
			// The entities are untracked, so rewriting Reason only changes what ToItemModel sees,
			// not the stored row.
			if (signal.Evidence != null)
			{
				foreach (var ev in signal.Evidence)
				{
					if (string.Equals(ev.RefTable, "CORAch", StringComparison.OrdinalIgnoreCase) && ev.RefId > 0 && !accessibleEvidenceAchIds.Contains(ev.RefId))
						ev.Reason = MaskAchievementTitleInReason(ev.Reason);
				}
			}
			var model = signal.ToItemModel();
			// Only models whose Subject is exactly "sou" and that carry a RefItemId get a title
			// from the batch lookup.
			if (string.Equals(model.Subject, "sou", StringComparison.Ordinal) && model.RefItemId.HasValue && sourceTitles != null)
			{
				if (sourceTitles.TryGetValue(model.RefItemId.Value, out var title))
					model.RefItemTitle = title;
			}
			result.Add(model);
		}
		return result;
	}

	public SignalItemModel GetSignalById(int signalId)
	{
		var signal = Db.Set<CORSignal>()
			.AsNoTracking()
			.Include(s => s.Type)
			.Include(s => s.Status)
			.Include(s => s.Evidence)
			.ThenInclude(e => e.Type)
			.Include(s => s.AchievementLinks)
			.ThenInclude(l => l.Ach)
			.Include(s => s.SourceLinks)
			.FirstOrDefault(s => s.Id == signalId);

		// An unknown id returns null even though the return type is non-nullable; the ! only
		// silences the compiler warning.
		if (signal == null) return null!;

		return signal.ToItemModel();
	}

	private const int UpstreamChokePointThreshold = 5;
	private const int MaxSafeDependencyDepth = 5;
	private const int FanInThreshold = 5;
	private const int SmartExplanationMaxTokens = 500;

	private const string SignalStatusActiveRef = "37";
	private const string SignalStatusResolvedRef = "38";
	private const string SignalStatusAcknowledgedRef = "39";

	protected const int StaleUpdateDays = 30;
	private const string StatusRefWarning = "2";
	private const string StatusRefCritical = "3";
	private const string StatusRefOnTarget = "1";

	private const int OwnerChurnThreshold = 3;
	private const int OwnerChurnWindowDays = 30;
}
