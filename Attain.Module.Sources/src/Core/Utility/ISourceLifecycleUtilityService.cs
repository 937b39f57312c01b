using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Utility service for source lifecycle, state transition, and acceptance management.
/// </summary>
public interface ISourceLifecycleUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Accepts a source, recording AI triage results (epistemic classification,
    /// bias audit, recency risk, key findings). Transitions to Accepted.
    /// </summary>
    /// <param name="sourceId">The source to accept.</param>
    /// <param name="reason">Audit reason for acceptance.</param>
    /// <param name="progressHandler">Optional progress handler for text extraction and embedding.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>The updated SourceModel.</returns>
    Task<SourceModel> AcceptSourceAsync(int sourceId, string? reason, IProgressHandler? progressHandler = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Rejects a source. Transitions to Rejected.
    /// </summary>
    /// <param name="sourceId">The source to reject.</param>
    /// <param name="reason">Audit reason for rejection.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>The updated SourceModel.</returns>
    Task<SourceModel> RejectSourceAsync(int sourceId, string? reason, CancellationToken cancellationToken = default);

    /// <summary>
    /// Archives a source. Can archive from Proposed, Ingested, or Accepted states.
    /// </summary>
    /// <param name="sourceId">The source to archive.</param>
    /// <param name="reason">Audit reason for archival.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>The updated SourceModel.</returns>
    Task<SourceModel> ArchiveSourceAsync(int sourceId, string? reason, CancellationToken cancellationToken = default);

    /// <summary>
    /// Supersedes a source, marking it as replaced by another accepted source.
    /// </summary>
    /// <param name="sourceId">The source being superseded.</param>
    /// <param name="replacedBySourceId">The source that replaces this one.</param>
    /// <param name="reason">Audit reason for supersession.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>The updated SourceModel.</returns>
    Task<SourceModel> SupersedeSourceAsync(int sourceId, int replacedBySourceId, string? reason, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reactivates a source from Archived or Rejected state. Only works from
    /// states marked as recoverable in the StateTransition reference table.
    /// </summary>
    /// <param name="sourceId">The source to reactivate.</param>
    /// <param name="reason">Audit reason for reactivation.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>The updated SourceModel.</returns>
    Task<SourceModel> ReactivateSourceAsync(int sourceId, string? reason, CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates whether a source can be accepted based on triage completeness.
    /// </summary>
    /// <param name="sourceId">The source to validate.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>Acceptance validation result.</returns>
    Task<AcceptanceValidationResultModel> ValidateForAcceptanceAsync(int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a state transition is allowed for a source.
    /// </summary>
    /// <param name="sourceId">The source to check.</param>
    /// <param name="targetStatusId">The target status ID.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>True if transition is allowed.</returns>
    Task<bool> IsTransitionAllowedAsync(int sourceId, int targetStatusId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all allowed transitions for a source's current state.
    /// </summary>
    /// <param name="sourceId">The source to check.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>Collection of target status names that are allowed.</returns>
    Task<ICollection<string>> GetAllowedTransitionsAsync(int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the audit history of state transitions for a source.
    /// </summary>
    /// <param name="sourceId">The source to query.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>Collection of state transition records ordered by date descending.</returns>
    Task<ICollection<StateTransitionModel>> GetTransitionHistoryAsync(int sourceId, CancellationToken cancellationToken = default);
}
