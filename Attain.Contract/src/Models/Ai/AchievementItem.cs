/*
 * Carries one achievement with its owner, its parent and child achievement ids, and a list of
 * owners, each with a name, a link type and department ids. Both classes start their lists empty,
 * so a newly built item has no null collections.
 */
using Newtonsoft.Json;

namespace Attain.Contract.Models.Ai;

public class AchievementItem
{
    public int Id { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? EndDate { get; set; }
    public int OwnerId { get; set; }
    public string? OwnerTitle { get; set; }
    public List<int> ParentIds { get; set; }
    public List<int> ChildIds { get; set; }
    public List<AchievementOwnerItem> Owners { get; set; }

    /// <summary>
    /// PendingChanges, FirstTimeApproval and AwaitingMyApproval are nullable and are left out of
    /// Newtonsoft.Json output when null, so they appear only once set.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? PendingChanges { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public bool? FirstTimeApproval { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public bool? AwaitingMyApproval { get; set; }

    public AchievementItem()
    {
        ParentIds = new List<int>();
        ChildIds = new List<int>();
        Owners = new List<AchievementOwnerItem>();
    }
}

public class AchievementOwnerItem
{
    public int Id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public int LinkTypeId { get; set; }
    public List<int> DepartmentIds { get; set; } = new List<int>();
}
