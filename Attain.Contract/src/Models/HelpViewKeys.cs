/*
 * Keys naming help views; the value equals HelpKeys.AchSetStatusPrefix without its trailing star.
 */
namespace Attain.Contract.Models;

public class HelpViewKeys
{
    public const string AchSetStatus = "ach-set-status";
}
