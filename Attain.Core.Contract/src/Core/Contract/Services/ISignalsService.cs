using Attain.Contract.Enums;
using Attain.Contract.Models;

namespace Attain.Core.Contract.Services;

public interface ISignalsService : ICoreService, IServiceWithCache
{
	/// <summary>
	/// Evaluates Outcome Risk Assessment signals for a specific achievement.
	/// </summary>
	/// <param name="achId">The achievement ID.</param>
	/// <param name="checkEligibility">Default false. if true, does a full eligibility check.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	Task EvaluateOutcomeRiskSignalsAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default);

	/// <summary>
	/// Evaluates Ownership and Accountability signals for a specific achievement.
	/// </summary>
	/// <param name="achId">The achievement ID.</param>
	/// <param name="checkEligibility">Default false. if true, does a full eligibility check.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	Task EvaluateOwnershipAccountabilitySignalsAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default);

	/// <summary>
	/// Evaluates Dependency &amp; Fragility Risk signals for a specific achievement.
	/// Flags achievements with high fan-in (many child achievements) as dependency hubs.
	/// </summary>
	/// <param name="achId">The achievement ID.</param>
	/// <param name="checkEligibility">Default false. if true, does a full eligibility check.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	Task EvaluateDependencyFragilitySignalsAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default);

	/// <summary>
	/// Evaluates all eligible achievements for Outcome Risk Assessment signals.
	/// </summary>
	/// <returns>Count of achievements processed.</returns>
	Task<int> EvaluateAllEligibleOutcomeRiskSignalsAsync();

	/// <summary>
	/// Evaluates all eligible achievements for Ownership and Accountability signals.
	/// </summary>
	/// <returns>Count of achievements processed.</returns>
	Task<int> EvaluateAllEligibleOwnershipAccountabilitySignalsAsync();

	/// <summary>
	/// Evaluates all eligible achievements for Dependency &amp; Fragility Risk signals.
	/// </summary>
	/// <returns>Count of achievements processed.</returns>
	Task<int> EvaluateAllEligibleDependencyFragilitySignalsAsync();

	/// <summary>
	/// Evaluates all eligible achievements for Missing Coverage Risk signals.
	/// Flags when qualifying child achievements from specified status/type criteria
	/// no longer cover the parent achievement's key results.
	/// </summary>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Count of achievements processed.</returns>
	Task<int> EvaluateAllEligibleMissingCoverageSignalsAsync(CancellationToken cancellationToken = default);

	Task<SemanticSimilarityTestResult> TestSemanticSimilarityAsync(string text1, string text2, string deploymentName = null, CancellationToken cancellationToken = default);

	Task<SignalExplanationModel> GenerateSignalSmartExplanationAsync(int signalId, bool force = false, CancellationToken cancellationToken = default);

	Task<IList<SignalItemModel>> GetAllSignalsAsync(CancellationToken cancellationToken = default);

	SignalItemModel GetSignalById(int signalId);

	Task<SignalItemModel> GetSignalForAchievementAsync(int achId, CancellationToken cancellationToken = default);

	Task<SignalItemModel> SetSignalStatusAsync(int signalId, string statusRef, CancellationToken cancellationToken = default);

	/// <summary>
	/// Purges (soft-deletes) signals matching the given type and code, along with their related chat history.
	/// </summary>
	/// <param name="signalTypeInternalRef">Signal type internal ref (e.g. "SIGRISK").</param>
	/// <param name="code">Signal code (e.g. 3).</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	Task PurgeSignalsAsync(string signalTypeInternalRef, int code, CancellationToken cancellationToken = default);
}
