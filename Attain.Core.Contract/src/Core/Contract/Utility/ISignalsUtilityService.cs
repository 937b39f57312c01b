/*
 * Declares the contract for evaluating, reading, updating, explaining and purging signals tied to
 * achievements. Per-achievement evaluators take an achievement id and an optional eligibility
 * check, while the EvaluateAllEligible methods take no id and return an int. Every other member is
 * async except GetSignalById.
 */
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Utility
{
    public interface ISignalsUtilityService : IUtilityService, IServiceWithCache
    {
        // evaluation processor
        Task EvaluateAchievementRiskSignalAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default);
        Task EvaluateOwnershipAccountabilitySignalAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default);
        Task EvaluateDependencyFragilitySignalAsync(int achId, bool checkEligibility = false, CancellationToken cancellationToken = default);
        /// <summary>
        /// Of the four sweeps, only the missing-coverage one accepts a CancellationToken, so the
        /// caller has no way through this contract to cancel the other three.
        /// </summary>
        Task<int> EvaluateAllEligibleOutcomeRiskSignalsAsync();
        Task<int> EvaluateAllEligibleOwnershipAccountabilitySignalsAsync();
        Task<int> EvaluateAllEligibleDependencyFragilitySignalsAsync();
        Task<int> EvaluateAllEligibleMissingCoverageSignalsAsync(CancellationToken cancellationToken = default);

        // semantic similarity
        Task<SemanticSimilarityTestResult> TestSemanticSimilarityAsync(string text1, string text2, string deploymentName = null, CancellationToken cancellationToken = default);

        Task<IList<SignalItemModel>> GetAllSignalsAsync(CancellationToken cancellationToken = default);
        SignalItemModel GetSignalById(int signalId);
        Task<SignalItemModel> GetSignalByIdAsync(int signalId, CancellationToken cancellationToken = default);
        Task<SignalItemModel> GetSignalForAchievementAsync(int achId, CancellationToken cancellationToken = default);
        Task<SignalItemModel> SetSignalStatusAsync(int signalId, string statusRef, CancellationToken cancellationToken = default);
        Task<SignalExplanationModel> GenerateSignalSmartExplanationAsync(int signalId, bool force = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// A purge is selected by a signal type reference and a code together.
        /// </summary>
        Task PurgeSignalsAsync(string signalTypeInternalRef, int code, CancellationToken cancellationToken = default);

    }
}
