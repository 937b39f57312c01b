/*
 * Is the same adapter for the individuals option interface: explicit interface members forward the
 * inherited Id, Title, Section and Order, and only subclasses can construct it.
 */
using System.Linq.Expressions;
using Attain.Contract.Models;

namespace Attain.Core.Contract.Filters
{
    public abstract class FilterSecondaryIndividualsOptionBase : FilterSecondaryOptionBase, IFilterSecondaryIndividualsOption
    {
        protected FilterSecondaryIndividualsOptionBase() { }

        int IFilterSecondaryIndividualsOption.Id { get => Id; }
        string IFilterSecondaryIndividualsOption.Title { get => Title; }
        int IFilterSecondaryIndividualsOption.Section { get => Section; }
        int IFilterSecondaryIndividualsOption.Order { get => Order; }
    }
}
