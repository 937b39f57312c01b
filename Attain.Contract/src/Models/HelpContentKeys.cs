/*
 * String keys for help content entries; the view-help key uses a star to separate its parts, as
 * the keys in HelpKeys do.
 */
namespace Attain.Contract.Models;

public class HelpContentKeys
{
    public const string AchStatusRequiresNote = "ach-status-requires-note";
    public const string AchStatusRequiresFullComplete = "ach-status-requires-full-complete";
    public const string AchStatusRequiresNoExpectedIndicators = "ach-status-requires-no-expected-indicators";
    public const string ViewHelpAchStatus = "view-help*ach-status";
}
