/*
 * Wraps a collection of class-typed items with two counts and optional measurement text. Items is
 * unset until assigned.
 */
namespace Attain.Contract.Models;

public class PageableListModel<TItem>
    where TItem : class
{
    public ICollection<TItem> Items { get; set; } = null!;
    public int Count { get; set; }
    public int CountAll { get; set; }
    public string? Measurements { get; set; }
}
