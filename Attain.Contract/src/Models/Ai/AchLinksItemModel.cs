/*
 * Gathers everything linked to one achievement in three lists, with switches for individuals and
 * achievements. Organizations have no switch.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Attain.Contract.Models.Ai;

public class AchLinksItemModel
{
    /// <summary>The achievement these links are for.</summary>
    public int AchId { get; set; }
    /// <summary>Whether individuals are enabled for this achievement.</summary>
    public bool LinkedIndividualsEnabled { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null, so callers can add or enumerate right away unless
    /// null is assigned later.
    /// </summary>
    public IList<AchLinkedIndividualItemModel> Individuals { get; set; } = new List<AchLinkedIndividualItemModel>();

    /// <summary>
    /// Whether dependencies or dependents are enabled for this achievement.
    /// </summary>
    public bool LinkedAchievementsEnabled { get; set; }
    public IList<AchLinkedAchievementItemModel> Achievements { get; set; } = new List<AchLinkedAchievementItemModel>();
    /// <summary>
    /// Also starts empty, as do the other two lists.
    /// </summary>
    public IList<AchLinkedOrgItemModel> Organizations { get; set; } = new List<AchLinkedOrgItemModel>();
}
