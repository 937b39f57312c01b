using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Business-layer service for change detection event orchestration.
/// Coordinates event dispatch and validation before delegating to storage.
/// </summary>
public interface IChangeDetectionUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Emits a source-level change event with validation.
    /// </summary>
    Task EmitSourceChangedAsync(int sourceId, string eventType, string category, int actorId, string? scope = null, string? details = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Emits a record-level change event with validation.
    /// </summary>
    Task EmitRecordChangedAsync(int recordId, string eventType, string category, int actorId, string? scope = null, string? details = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Emits a link-level change event with validation.
    /// </summary>
    Task EmitLinkChangedAsync(int linkId, string eventType, int sourceId, int recordId, int actorId, string? details = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves recent changes with optional filtering and validation.
    /// </summary>
    Task<IReadOnlyList<ChangeEventModel>> GetRecentChangesAsync(int count = 0, string? entityType = null, string? eventType = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves changes within a date range with optional filtering.
    /// </summary>
    Task<IReadOnlyList<ChangeEventModel>> GetChangesByDateRangeAsync(DateTime startDate, DateTime endDate, string? entityType = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves changes for a specific entity.
    /// </summary>
    Task<IReadOnlyList<ChangeEventModel>> GetChangesByEntityAsync(string entityType, int entityId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves unprocessed change events with optional limit.
    /// </summary>
    Task<IReadOnlyList<ChangeEventModel>> GetUnprocessedChangesAsync(int count = 0, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks a change event as processed.
    /// </summary>
    Task MarkAsProcessedAsync(int eventId, CancellationToken cancellationToken = default);
}
