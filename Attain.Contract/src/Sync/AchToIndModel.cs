/*
 * Has the same fields as AchToIndItemModel under its own type name and adds no members.
 */
namespace Attain.Contract.Sync
{
    public class AchToIndModel : AchToIndItemModel { }
}
