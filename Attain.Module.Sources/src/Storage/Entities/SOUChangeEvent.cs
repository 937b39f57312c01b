using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Changes to SOUSource and associations for application effect.
/// </summary>
public class SOUChangeEvent : SharedVersionable<int>
{
    /// <summary>
    /// Database assigned primary key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Identifier of the changed entity.
    /// </summary>
    public int EntityId { get; set; }

    /// <summary>
    /// Account ID.
    /// </summary>
    public int ActorId { get; set; }

    /// <summary>
    /// When event occurred. Stored with UTC value.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Scope of change (e.g. "General", "CatalogInfo", etc).
    /// </summary>
    public string? Scope { get; set; }

    /// <summary>
    /// JSON or freeform detail.
    /// </summary>
    public string? Details { get; set; }

    /// <summary>
    /// True if downstream sync has completed.
    /// </summary>
    public bool IsProcessed { get; set; }

    /// <summary>
    /// When marked processed; null until then. Stored with UTC value.
    /// </summary>
    public DateTime? ProcessedAt { get; set; }

    /// <summary>
    /// Type of event (e.g. "Create", "Update", "Approve", "StateTransition").
    /// </summary>
    public string EventType { get; set; } = string.Empty;

    /// <summary>
    /// Entity type (e.g. "Source", "SourceSummary").
    /// </summary>
    public string EntityType { get; set; } = string.Empty;

    /// <summary>
    /// Category (e.g. "General", "Validation", "Processing").
    /// </summary>
    public string Category { get; set; } = string.Empty;
}
