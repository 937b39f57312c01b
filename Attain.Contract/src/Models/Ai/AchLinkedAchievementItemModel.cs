/*
 * One achievement linked to an achievement: its id, the side of the link and the link type.
 */
namespace Attain.Contract.Models.Ai;

public class AchLinkedAchievementItemModel
{
    public int AchId { get; set; }
    public string? Side { get; set; }
    public string? LinkType { get; set; }
}
