/*
 * Describes one indicator of an achievement: title, due date, status title, and flags for an open
 * status and overdue.
 */
namespace Attain.Contract.Models.Ai;

public class AchIndicatorItemModel
{
    public int IndicatorId { get; set; }
    public int AchId { get; set; }
    public string? Title { get; set; }
    public DateTime DueDate { get; set; }
    public string? StatusTitle { get; set; }
    public bool StatusOpen { get; set; }
    public bool Overdue { get; set; }
}
