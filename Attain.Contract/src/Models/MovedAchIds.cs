/*
 * Pairs a manager's id with that manager's name, which defaults to empty.
 */
namespace Attain.Contract.Models;

public class MovedAchIds
{
    public int ManagerId { get; set; }
    public string ManagerName { get; set; } = string.Empty;
}
