/*
 * Exposes evaluation, lookup, explanation, status and purge operations on signals as a service,
 * and each member forwards its arguments to a method of the same or a near name on
 * Utility.Signals. Single-achievement evaluations take an achievement id plus a checkEligibility
 * flag that defaults to false. Batch evaluations take no id and return the helper's int unchanged.
 * Cancellation tokens are passed straight through wherever a member accepts one, and the class
 * keeps no state between calls.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Contract.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Services;

/// <summary>
/// ServiceExport lists ISignalsService and ICoreService with DependencyScope.Scoped, so a new
/// member also needs declaring on ISignalsService for interface callers.
/// </summary>
[ServiceExport(typeof(ISignalsService), typeof(ICoreService), DependencyScope.Scoped)]
[ServiceFilter]
public class SignalsService : CoreService, ISignalsService
{
	public SignalsService(CoreDependencies coreDependencies) : base(coreDependencies)
	{
	}

	/// <summary>
	/// Outcome risk is forwarded to EvaluateAchievementRiskSignalAsync, a helper whose name differs
	/// from this member's.
	/// </summary>
	[LogBefore("evaluate outcome risk signals for achievement #{achId} (checkEligibility={checkEligibility})")]
	public async Task EvaluateOutcomeRiskSignalsAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default) =>
		await Utility.Signals.EvaluateAchievementRiskSignalAsync(achId, checkEligibility, cancellationToken);

	[LogBefore("evaluate ownership and accountability signals for achievement #{achId} (checkEligibility={checkEligibility})")]
	public async Task EvaluateOwnershipAccountabilitySignalsAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default) =>
		await Utility.Signals.EvaluateOwnershipAccountabilitySignalAsync(achId, checkEligibility, cancellationToken);

	[LogBefore("evaluate dependency fragility signals for achievement #{achId} (checkEligibility={checkEligibility})")]
	public async Task EvaluateDependencyFragilitySignalsAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default) =>
		await Utility.Signals.EvaluateDependencyFragilitySignalAsync(achId, checkEligibility, cancellationToken);

	/// <summary>
	/// Unlike the single-achievement forms, this batch and the two after it take no
	/// CancellationToken. A batch started through them cannot be cancelled from this service.
	/// </summary>
	[LogBefore("batch evaluate outcome risk signals for all eligible achievements")]
	public async Task<int> EvaluateAllEligibleOutcomeRiskSignalsAsync() =>
		await Utility.Signals.EvaluateAllEligibleOutcomeRiskSignalsAsync();

	[LogBefore("batch evaluate ownership and accountability signals for all eligible achievements")]
	public async Task<int> EvaluateAllEligibleOwnershipAccountabilitySignalsAsync() =>
		await Utility.Signals.EvaluateAllEligibleOwnershipAccountabilitySignalsAsync();

	[LogBefore("batch evaluate dependency fragility signals for all eligible achievements")]
	public async Task<int> EvaluateAllEligibleDependencyFragilitySignalsAsync() =>
		await Utility.Signals.EvaluateAllEligibleDependencyFragilitySignalsAsync();

	/// <summary>
	/// This is the only batch form that accepts a token, and it works over sources rather than
	/// achievements.
	/// </summary>
	[LogBefore("batch evaluate missing coverage signals for all eligible sources")]
	public async Task<int> EvaluateAllEligibleMissingCoverageSignalsAsync(CancellationToken cancellationToken = default) =>
		await Utility.Signals.EvaluateAllEligibleMissingCoverageSignalsAsync(cancellationToken);

	/// <summary>
	/// deploymentName defaults to null and is forwarded as is, and neither text is checked here
	/// before the helper receives it.
	/// </summary>
	[LogBefore("test semantic similarity (deploymentName={deploymentName})")]
	public async Task<SemanticSimilarityTestResult> TestSemanticSimilarityAsync(string text1, string text2, string deploymentName = null,
		CancellationToken cancellationToken = default) =>
		await Utility.Signals.TestSemanticSimilarityAsync(text1, text2, deploymentName, cancellationToken);

	/// <summary>
	/// force defaults to false and is passed through unchanged, as is the token.
	/// </summary>
	[LogBefore("generate smart explanation for signal #{signalId} (force={force})")]
	public async Task<SignalExplanationModel> GenerateSignalSmartExplanationAsync(int signalId, bool force = false, CancellationToken cancellationToken = default) =>
		await Utility.Signals.GenerateSignalSmartExplanationAsync(signalId, force, cancellationToken);

	[LogBefore("retrieve all signals with associated achievements and evidence")]
	public async Task<IList<SignalItemModel>> GetAllSignalsAsync(CancellationToken cancellationToken = default) =>
		await Utility.Signals.GetAllSignalsAsync(cancellationToken);

	/// <summary>
	/// This is the one synchronous lookup in the class and takes no token, so a helper exception
	/// reaches the caller directly rather than through a task.
	/// </summary>
	[LogBefore("get signal with ID #{signalId}")]
	public SignalItemModel GetSignalById(int signalId) =>
		Utility.Signals.GetSignalById(signalId);

	[LogBefore("get signal for achievement #{achId}")]
	public async Task<SignalItemModel> GetSignalForAchievementAsync(int achId, CancellationToken cancellationToken = default) =>
		await Utility.Signals.GetSignalForAchievementAsync(achId, cancellationToken);

	/// <summary>
	/// statusRef is a string reference forwarded unchanged, and the returned model is whatever the
	/// helper produces.
	/// </summary>
	[LogBefore("set status '{statusRef}' for signal #{signalId}")]
	public async Task<SignalItemModel> SetSignalStatusAsync(int signalId, string statusRef, CancellationToken cancellationToken = default) =>
		await Utility.Signals.SetSignalStatusAsync(signalId, statusRef, cancellationToken);

	/// <summary>
	/// The type reference and code are both forwarded unchanged, and which signals they select is
	/// left to the helper.
	/// </summary>
	[LogBefore("purge signals for signal type '{signalTypeInternalRef}' (code={code})")]
	public async Task PurgeSignalsAsync(string signalTypeInternalRef, int code,
		CancellationToken cancellationToken = default) =>
		await Utility.Signals.PurgeSignalsAsync(signalTypeInternalRef, code, cancellationToken);
}
