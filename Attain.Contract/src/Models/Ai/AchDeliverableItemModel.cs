/*
 * Describes one deliverable tied to an achievement through AchId, with description, order,
 * conjunction, and a Targets list that starts empty alongside TargetsTotal and TargetsHasMore.
 */
namespace Attain.Contract.Models.Ai;

public class AchDeliverableItemModel
{
    public int DeliverableId { get; set; }
    public int AchId { get; set; }
    public string? Description { get; set; }
    public int Order { get; set; }
    public string? Conjunction { get; set; }
    public int TargetsTotal { get; set; }
    public bool TargetsHasMore { get; set; }
    public IList<AchTargetItemModel> Targets { get; set; } = new List<AchTargetItemModel>();
}
