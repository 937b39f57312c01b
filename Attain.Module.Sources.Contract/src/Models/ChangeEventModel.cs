/*
 * A plain data carrier for one change event: which entity changed and how, under which category
 * and scope, who made the change and when, and whether and when it was processed.
 */
namespace Attain.Module.Sources.Contract.Models;

public class ChangeEventModel
{
    public int Id { get; set; }
    public string EventType { get; set; }
    public string EntityType { get; set; }
    public int EntityId { get; set; }
    public string Category { get; set; }
    public int ActorId { get; set; }
    public DateTime Timestamp { get; set; }
    public string Scope { get; set; }
    public string Details { get; set; }
    public bool IsProcessed { get; set; }
    /// <summary>
    /// Nullable, unlike Timestamp.
    /// </summary>
    public DateTime? ProcessedAt { get; set; }
}
