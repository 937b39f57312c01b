/*
 * Pairs the request data with Skip and Take values for paging.
 */
namespace Attain.Contract.Models;

public class PageableRequestModel<TData>
    where TData : class
{
    public TData Data { get; set; } = null!;
    public int Skip { get; set; }
    public int Take { get; set; }
}
