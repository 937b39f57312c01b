/*
 * Has the same fields as AchToAchItemModel under its own type name and adds no members.
 */
namespace Attain.Contract.Sync
{
    public class AchToAchModel : AchToAchItemModel { }
}
