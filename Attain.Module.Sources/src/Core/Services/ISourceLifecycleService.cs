/*
 * Moves a source between lifecycle states: accept, reject, archive, supersede and reactivate. Each
 * move requires a reason and returns a source model. ValidateForAcceptanceAsync,
 * IsTransitionAllowedAsync and GetAllowedTransitionsAsync let callers check a move before making
 * it, and GetTransitionHistoryAsync lists past moves.
 */
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Services;

public interface ISourceLifecycleService : IServiceWithCache, ISourcesCoreUtilityService
{
    /// <summary>
    /// Only acceptance takes a progress handler, and it is optional.
    /// </summary>
    Task<SourceModel> AcceptSourceAsync(
        int sourceId,
        string reason,
        IProgressHandler? progressHandler = null,
        CancellationToken cancellationToken = default);

    Task<SourceModel> RejectSourceAsync(
        int sourceId,
        string reason,
        CancellationToken cancellationToken = default);

    Task<SourceModel> ArchiveSourceAsync(
        int sourceId,
        string reason,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Superseding also names the replacing source through replacedBySourceId.
    /// </summary>
    Task<SourceModel> SupersedeSourceAsync(
        int sourceId,
        int replacedBySourceId,
        string reason,
        CancellationToken cancellationToken = default);

    Task<SourceModel> ReactivateSourceAsync(
        int sourceId,
        string reason,
        CancellationToken cancellationToken = default);

    Task<AcceptanceValidationResultModel> ValidateForAcceptanceAsync(
        int sourceId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks a target by numeric status id, whereas GetAllowedTransitionsAsync reports targets as
    /// strings.
    /// </summary>
    Task<bool> IsTransitionAllowedAsync(
        int sourceId,
        int targetStatusId,
        CancellationToken cancellationToken = default);

    Task<ICollection<string>> GetAllowedTransitionsAsync(
        int sourceId,
        CancellationToken cancellationToken = default);

    Task<ICollection<StateTransitionModel>> GetTransitionHistoryAsync(
        int sourceId,
        CancellationToken cancellationToken = default);
}
