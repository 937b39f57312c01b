/*
 * Pairs an integer id with a title.
 */
namespace Attain.Contract.Models;

public class IdTitleModel
{
    public int Id { get; set; }
    public string Title { get; set; }
}
