using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Attain.Api.Controllers
{
    [ApiController]
    [Authorize]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class SignalController : AttainController
    {
        public SignalController(ExportFactory<ICoreServices> coreServices, Core.CoreDependencies coreDependencies)
            : base(coreServices, coreDependencies) { }

        /// <summary>
        /// Evaluates all four signal types (Outcome Risk, Ownership &amp; Accountability, Dependency Fragility, Missing Coverage) for all eligible achievements in batch.
        /// </summary>
        /// <remarks>
        /// The signal types are evaluated sequentially. The result holds the processed count and duration for each signal type as well as the overall timing.
        /// </remarks>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">
        /// Batch evaluation completed.
        /// 
        /// Returns evaluation results with:
        /// - Processed counts for each of the 4 signal types
        /// - Durations for each signal type
        /// - Execution timing information
        /// </response>
        [HttpGet("EvaluateAllSignals")]
        [LogException("evaluate all signal types (batch)")]
        public async Task<SignalBatchEvaluationResult> EvaluateAllSignals(
            CancellationToken cancellationToken = default)
        {
            var overallStopwatch = Stopwatch.StartNew();
            var result = new SignalBatchEvaluationResult
            {
                StartedAt = DateTime.UtcNow,
                ServerName = Environment.MachineName
            };

            Log.Info($"Starting batch evaluation of all 4 signal types.");

            // Evaluate Outcome Risk signals for all eligible achievements
            var sw = Stopwatch.StartNew();
            result.OutcomeRiskProcessed = await Core.Signals.EvaluateAllEligibleOutcomeRiskSignalsAsync();
            sw.Stop();
            result.OutcomeRiskDurationSeconds = sw.Elapsed.TotalSeconds;
            Log.Info($"Outcome Risk completed: {result.OutcomeRiskProcessed} processed in {sw.Elapsed.TotalSeconds:F1}s.");

            // Evaluate Ownership & Accountability signals for all eligible achievements
            sw.Restart();
            result.OwnershipAccountabilityProcessed = await Core.Signals.EvaluateAllEligibleOwnershipAccountabilitySignalsAsync();
            sw.Stop();
            result.OwnershipAccountabilityDurationSeconds = sw.Elapsed.TotalSeconds;
            Log.Info($"Ownership & Accountability completed: {result.OwnershipAccountabilityProcessed} processed in {sw.Elapsed.TotalSeconds:F1}s.");

            // Evaluate Dependency Fragility signals for all eligible achievements
            sw.Restart();
            result.DependencyFragilityProcessed = await Core.Signals.EvaluateAllEligibleDependencyFragilitySignalsAsync();
            sw.Stop();
            result.DependencyFragilityDurationSeconds = sw.Elapsed.TotalSeconds;
            Log.Info($"Dependency Fragility completed: {result.DependencyFragilityProcessed} processed in {sw.Elapsed.TotalSeconds:F1}s.");

            // Evaluate Missing Coverage signals for all eligible achievements
            sw.Restart();
            result.MissingCoverageProcessed = await Core.Signals.EvaluateAllEligibleMissingCoverageSignalsAsync();
            sw.Stop();
            result.MissingCoverageDurationSeconds = sw.Elapsed.TotalSeconds;
            Log.Info($"Missing Coverage completed: {result.MissingCoverageProcessed} processed in {sw.Elapsed.TotalSeconds:F1}s.");

            overallStopwatch.Stop();
            result.TotalDurationSeconds = overallStopwatch.Elapsed.TotalSeconds;
            result.CompletedAt = DateTime.UtcNow;
            result.Success = true;

            Log.Info($"Batch evaluation completed successfully in {result.TotalDurationSeconds:F1}s.");

            return result;
        }

        /// <summary>
        /// Evaluates achievement-based signal types (Outcome Risk, Ownership &amp; Accountability, Dependency Fragility) for all eligible achievements in batch.
        /// </summary>
        /// <remarks>
        /// Evaluates Outcome Risk, Ownership &amp; Accountability, and Dependency Fragility. Missing Coverage is excluded.
        /// </remarks>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Batch evaluation completed.</response>
        [HttpGet("EvaluateAchBasedSignals")]
        [LogException("evaluate achievement-based signals (batch)")]
        public async Task<SignalBatchEvaluationResult> EvaluateAchBasedSignals(
            CancellationToken cancellationToken = default)
        {
            var overallStopwatch = Stopwatch.StartNew();
            var result = new SignalBatchEvaluationResult
            {
                StartedAt = DateTime.UtcNow,
                ServerName = Environment.MachineName
            };

            Log.Info("Starting batch evaluation of achievement-based signals (Outcome Risk, Ownership & Accountability, Dependency Fragility).");

            var sw = Stopwatch.StartNew();
            result.OutcomeRiskProcessed = await Core.Signals.EvaluateAllEligibleOutcomeRiskSignalsAsync();
            sw.Stop();
            result.OutcomeRiskDurationSeconds = sw.Elapsed.TotalSeconds;
            Log.Info($"Outcome Risk completed: {result.OutcomeRiskProcessed} processed in {sw.Elapsed.TotalSeconds:F1}s.");

            sw.Restart();
            result.OwnershipAccountabilityProcessed = await Core.Signals.EvaluateAllEligibleOwnershipAccountabilitySignalsAsync();
            sw.Stop();
            result.OwnershipAccountabilityDurationSeconds = sw.Elapsed.TotalSeconds;
            Log.Info($"Ownership & Accountability completed: {result.OwnershipAccountabilityProcessed} processed in {sw.Elapsed.TotalSeconds:F1}s.");

            sw.Restart();
            result.DependencyFragilityProcessed = await Core.Signals.EvaluateAllEligibleDependencyFragilitySignalsAsync();
            sw.Stop();
            result.DependencyFragilityDurationSeconds = sw.Elapsed.TotalSeconds;
            Log.Info($"Dependency Fragility completed: {result.DependencyFragilityProcessed} processed in {sw.Elapsed.TotalSeconds:F1}s.");

            overallStopwatch.Stop();
            result.TotalDurationSeconds = overallStopwatch.Elapsed.TotalSeconds;
            result.CompletedAt = DateTime.UtcNow;
            result.Success = true;

            Log.Info($"Achievement-based signals evaluation completed successfully in {result.TotalDurationSeconds:F1}s.");

            return result;
        }

        /// <summary>
        /// Evaluates source-based signal types (Missing Coverage) for all eligible achievements in batch.
        /// </summary>
        /// <remarks>
        /// Evaluates Missing Coverage only.
        /// </remarks>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Batch evaluation completed.</response>
        [HttpGet("EvaluateSourceBasedSignals")]
        [LogException("evaluate source-based signals (batch)")]
        public async Task<SignalBatchEvaluationResult> EvaluateSourceBasedSignals(
            CancellationToken cancellationToken = default)
        {
            var overallStopwatch = Stopwatch.StartNew();
            var result = new SignalBatchEvaluationResult
            {
                StartedAt = DateTime.UtcNow,
                ServerName = Environment.MachineName
            };

            Log.Info("Starting batch evaluation of source-based signals (Missing Coverage).");

            var sw = Stopwatch.StartNew();
            result.MissingCoverageProcessed = await Core.Signals.EvaluateAllEligibleMissingCoverageSignalsAsync(cancellationToken);
            sw.Stop();
            result.MissingCoverageDurationSeconds = sw.Elapsed.TotalSeconds;
            Log.Info($"Missing Coverage completed: {result.MissingCoverageProcessed} processed in {sw.Elapsed.TotalSeconds:F1}s.");

            overallStopwatch.Stop();
            result.TotalDurationSeconds = overallStopwatch.Elapsed.TotalSeconds;
            result.CompletedAt = DateTime.UtcNow;
            result.Success = true;

            Log.Info($"Source-based signals evaluation completed successfully in {result.TotalDurationSeconds:F1}s.");

            return result;
        }

        /// <summary>
        /// Evaluates Outcome Risk signals for all eligible achievements.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">
        /// Outcome risk signal evaluation batch process completed.
        /// 
        /// Returns the number of processed achievements.
        /// </response>
        [HttpGet("EvaluateAchRiskSignals")]
        [LogException("evaluate all eligible outcome risk signals")]
        public async Task<int> EvaluateAchRiskSignals(
            CancellationToken cancellationToken = default)
        {
            return await Core.Signals.EvaluateAllEligibleOutcomeRiskSignalsAsync();
        }

        /// <summary>
        /// Evaluates Ownership &amp; Accountability signals for all eligible achievements.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Batch evaluation completed.</response>
        [HttpGet("EvaluateOwnershipAccountabilitySignals")]
        [LogException("evaluate all eligible ownership and accountability signals")]
        public async Task<int> EvaluateOwnershipAccountabilitySignals(
            CancellationToken cancellationToken = default)
        {
            return await Core.Signals.EvaluateAllEligibleOwnershipAccountabilitySignalsAsync();
        }

        /// <summary>
        /// Evaluates Dependency Fragility signals for all eligible achievements.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Batch evaluation completed.</response>
        [HttpGet("EvaluateDependencyFragilitySignals")]
        [LogException("evaluate all eligible dependency fragility signals")]
        public async Task<int> EvaluateDependencyFragilitySignals(
            CancellationToken cancellationToken = default)
        {
            return await Core.Signals.EvaluateAllEligibleDependencyFragilitySignalsAsync();
        }

        /// <summary>
        /// Evaluates Missing Coverage signals for all eligible achievements.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Batch evaluation completed.</response>
        [HttpGet("EvaluateMissingCoverageSignals")]
        [LogException("evaluate all eligible missing coverage signals")]
        public async Task<int> EvaluateMissingCoverageSignals(
            CancellationToken cancellationToken = default)
        {
            return await Core.Signals.EvaluateAllEligibleMissingCoverageSignalsAsync(cancellationToken);
        }

        /// <summary>
        /// Manually triggers Outcome Risk signal evaluation for a specific achievement.
        /// </summary>
        /// <param name="achId">Achievement ID</param>
        /// <param name="checkEligibility">Whether to check eligibility before evaluating (default: false)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Evaluation completed.</response>
        [HttpGet("EvaluateOutcomeRisk/{achId}")]
        [LogException("evaluate outcome risk signals for achievement #{achId}")]
        public async Task<bool> EvaluateOutcomeRisk(
            int achId,
            bool checkEligibility = false,
            CancellationToken cancellationToken = default)
        {
            await Core.Signals.EvaluateOutcomeRiskSignalsAsync(achId, checkEligibility, cancellationToken);
            return true;
        }

        /// <summary>
        /// Manually triggers Ownership &amp; Accountability signal evaluation for a specific achievement.
        /// </summary>
        /// <param name="achId">Achievement ID</param>
        /// <param name="checkEligibility">Whether to check eligibility before evaluating (default: false)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Evaluation completed.</response>
        [HttpGet("EvaluateOwnershipAccountability/{achId}")]
        [LogException("evaluate ownership and accountability signals for achievement #{achId}")]
        public async Task<bool> EvaluateOwnershipAccountability(
            int achId,
            bool checkEligibility = false,
            CancellationToken cancellationToken = default)
        {
            await Core.Signals.EvaluateOwnershipAccountabilitySignalsAsync(achId, checkEligibility, cancellationToken);
            return true;
        }

        /// <summary>
        /// Manually triggers Dependency Fragility signal evaluation for a specific achievement.
        /// </summary>
        /// <param name="achId">Achievement ID</param>
        /// <param name="checkEligibility">Whether to check eligibility before evaluating (default: false)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Evaluation completed.</response>
        [HttpGet("EvaluateDependencyFragility/{achId}")]
        [LogException("evaluate dependency fragility signals for achievement #{achId}")]
        public async Task<bool> EvaluateDependencyFragility(
            int achId,
            bool checkEligibility = false,
            CancellationToken cancellationToken = default)
        {
            await Core.Signals.EvaluateDependencyFragilitySignalsAsync(achId, checkEligibility, cancellationToken);
            return true;
        }

        [HttpGet("list")]
        [LogException("get all signals")]
        public async Task<System.Collections.Generic.IList<SignalItemModel>> List(
            CancellationToken cancellationToken = default)
        {
            return await Core.Signals.GetAllSignalsAsync(cancellationToken);
        }

        /// <summary>
        /// Evaluates the achievement-based signal types for a specific achievement: Outcome Risk, Dependency Fragility, and Ownership &amp; Accountability.
        /// </summary>
        /// <param name="id">Achievement ID</param>
        /// <param name="checkEligibility">When true, only evaluates if the achievement meets eligibility criteria. When false (default), evaluates regardless of eligibility.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">The aggregated signal item with all evaluated signal types.</response>
        [HttpPost("evaluate/{id}")]
        [LogException("evaluate all signal types for achievement #{id}")]
        public async Task<ActionResult<SignalItemModel>> Evaluate(
            int id,
            bool checkEligibility = false,
            CancellationToken cancellationToken = default)
        {
            // Evaluate each signal type separately
            await Core.Signals.EvaluateOutcomeRiskSignalsAsync(id, checkEligibility, cancellationToken);
            await Core.Signals.EvaluateDependencyFragilitySignalsAsync(id, checkEligibility, cancellationToken);
            await Core.Signals.EvaluateOwnershipAccountabilitySignalsAsync(id, checkEligibility, cancellationToken);
            // Retrieve the full signal item after evaluation completes
            var result = await Core.Signals.GetSignalForAchievementAsync(id, cancellationToken);

            return Ok(result);
        }

        [HttpPost("status/{id}")]
        [LogException("update status of signal #{id} to '{statusRef}'")]
        public async Task<SignalItemModel> Status(int id, string statusRef, CancellationToken cancellationToken = default)
        {
            return await Core.Signals.SetSignalStatusAsync(id, statusRef, cancellationToken);
        }

        /// <summary>
        /// Generates a smart explanation for a signal.
        /// </summary>
        /// <param name="id">Signal ID</param>
        /// <param name="force">Force generation of the explanation</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">The generated signal explanation.</response>
        [HttpPost("explain/{id}")]
        [LogException("generate smart explanation for signal #{id}")]
        public async Task<SignalExplanationModel> Explain(int id, bool force = false, CancellationToken cancellationToken = default)
        {
            return await Core.Signals.GenerateSignalSmartExplanationAsync(id, force, cancellationToken);
        }

        [HttpPost("purge")]
        [LogException("purge signals for signal type '{signalTypeInternalRef}'")]
        public async Task Purge(string signalTypeInternalRef, int code, CancellationToken cancellationToken = default)
        {
            await Core.Signals.PurgeSignalsAsync(signalTypeInternalRef, code, cancellationToken);
        }

        /// <summary>
        /// Tests semantic similarity between two text phrases.
        /// </summary>
        /// <param name="text1">First text phrase</param>
        /// <param name="text2">Second text phrase</param>
        /// <param name="deploymentName">Optional deployment name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Semantic similarity test result</returns>
        [HttpGet("test/semantic-similarity")]
        [LogException("test semantic similarity between two text phrases")]
        public async Task<SemanticSimilarityTestResult> TestSemanticSimilarity(string text1, string text2, string? deploymentName = null, CancellationToken cancellationToken = default)
        {
            return await Core.Signals.TestSemanticSimilarityAsync(text1, text2, deploymentName, cancellationToken);
        }
    }
}
