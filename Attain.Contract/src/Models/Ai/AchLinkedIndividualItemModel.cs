/*
 * One individual linked to an achievement: id, name, link type, and whether the individual is
 * inactive.
 */
namespace Attain.Contract.Models.Ai;

public class AchLinkedIndividualItemModel
{
    public int IndId { get; set; }
    public string? Name { get; set; }
    public string? LinkType { get; set; }
    public bool Inactive { get; set; }
}
