/*
 * Adapts a secondary filter option to the achievements option interface by exposing the inherited
 * Id, Title, Section and Order through explicit interface members; the protected constructor means
 * only subclasses create instances.
 */
using System.Linq.Expressions;
using Attain.Contract.Models;

namespace Attain.Core.Contract.Filters
{
    public abstract class FilterSecondaryAchievementsOptionBase : FilterSecondaryOptionBase, IFilterSecondaryAchievementsOption
    {
        protected FilterSecondaryAchievementsOptionBase() { }

        int IFilterSecondaryAchievementsOption.Id { get => Id; }
        string IFilterSecondaryAchievementsOption.Title { get => Title; }
        int IFilterSecondaryAchievementsOption.Section { get => Section; }
        int IFilterSecondaryAchievementsOption.Order { get => Order; }
    }
}
