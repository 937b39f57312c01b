/*
 * Plain data holder for one organization linked to an achievement, with a nullable title.
 */
using System.Text.Json.Serialization;

namespace Attain.Contract.Models.Ai;

public class AchLinkedOrgItemModel
{
    public int OrgId { get; set; }
    public string? Title { get; set; }
}
