/*
 * None is 0 and Deliverable is the only named factor, at 1.
 */
namespace Attain.Contract.Enums;

public enum AchievementQualityFactor
{
    None = 0,
    Deliverable = 1 // 1:1
}
