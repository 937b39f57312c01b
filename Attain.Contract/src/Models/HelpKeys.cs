/*
 * All values begin with AchSetStatusPrefix, so a starts-with test on "ach-set-status*" matches
 * each of the other three keys.
 */
namespace Attain.Contract.Models;

/// <summary>
/// Must match seed {help_key}
/// </summary>
public class HelpKeys
{
    public const string AchSetStatusPrefix = "ach-set-status*";
    public const string AchSetStatusNoteOpenCritical = "ach-set-status*note-open-critical";
    public const string AchSetStatusCompleteClosedAchieved = "ach-set-status*complete-closed-achieved";
    public const string AchSetStatusViewHelp = "ach-set-status*view-help";
}
