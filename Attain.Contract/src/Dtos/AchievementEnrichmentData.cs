/*
 * Holds extra details for one achievement: a description, parent and child ids, and owners with
 * names, department ids and a link type id. The collections start empty, never null.
 */
namespace Attain.Contract.Dtos;

public class AchievementEnrichmentData
{
    public string Description { get; set; } = string.Empty;
    public List<int> ParentIds { get; set; } = [];
    public List<int> ChildIds { get; set; } = [];
    public List<AchievementOwnerInfo> Owners { get; set; } = [];
}

public class AchievementOwnerInfo
{
    public int Id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public List<int> DepartmentIds { get; set; } = [];
    public int LinkTypeId { get; set; }
}
