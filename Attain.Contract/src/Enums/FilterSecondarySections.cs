/*
 * Achievements is 1, so the three members after it take 2, 3 and 4 implicitly; Individuals jumps
 * to 100.
 */
namespace Attain.Contract.Enums;

public enum FilterSecondarySections
{
    Other = 0,
    Achievements = 1,
    AchievementDeliverables,
    AchievementIndicators,
    AchievementNotifications,
    Individuals = 100,
}
