/*
 * Exposes read-only Id, Title, Section and Order values for a filter option.
 */
namespace Attain.Core.Contract.Filters
{
    public interface IFilterSecondaryIndividualsOption
    {
        int Id { get; }
        string Title { get; }
        int Section { get; }
        int Order { get; }
    }
}
