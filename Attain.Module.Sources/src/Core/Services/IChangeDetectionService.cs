/*
 * Emits change events for sources, records and links, and reads them back by recency, by date
 * range, by entity, or as an unprocessed backlog. Consumers can fetch unprocessed events and then
 * call MarkAsProcessedAsync with each event id.
 */
using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Services;

public interface IChangeDetectionService : IServiceWithCache, ISourcesCoreUtilityService
{
    Task EmitSourceChangedAsync(
        int sourceId,
        string eventType,
        string category,
        int actorId,
        string? scope = null,
        string? details = null,
        CancellationToken cancellationToken = default);

    Task EmitRecordChangedAsync(
        int recordId,
        string eventType,
        string category,
        int actorId,
        string? scope = null,
        string? details = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Link events carry both a source id and a record id. Unlike source and record events, they
    /// take no category or scope.
    /// </summary>
    Task EmitLinkChangedAsync(
        int linkId,
        string eventType,
        int sourceId,
        int recordId,
        int actorId,
        string? details = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The count defaults to 0 here and in GetUnprocessedChangesAsync. The entity type and event
    /// type filters are optional.
    /// </summary>
    Task<IReadOnlyList<ChangeEventModel>> GetRecentChangesAsync(
        int count = 0,
        string? entityType = null,
        string? eventType = null,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ChangeEventModel>> GetChangesByDateRangeAsync(
        DateTime startDate,
        DateTime endDate,
        string? entityType = null,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ChangeEventModel>> GetChangesByEntityAsync(
        string entityType,
        int entityId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ChangeEventModel>> GetUnprocessedChangesAsync(
        int count = 0,
        CancellationToken cancellationToken = default);

    Task MarkAsProcessedAsync(
        int eventId,
        CancellationToken cancellationToken = default);
}
