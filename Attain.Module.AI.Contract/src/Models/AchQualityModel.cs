/*
 * Pairs one quality factor and an integer rating with a deliverable assessment, identified by Id
 * and AchId.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;

namespace Attain.Module.AI.Contract.Models;

public class AchQualityModel
{
    public int Id { get; set; }
    public int AchId { get; set; }
    public AchievementQualityFactor Factor { get; set; }
    public int Rating { get; set; }
    public DeliverableAnalysis Assessment { get; set; }
}
