/*
 * The type of a signal: id, internal reference and title.
 */
namespace Attain.Contract.Models;

public class SignalTypeItemModel
{
    public int Id { get; set; }
    public string? InternalRef { get; set; }
    public string? Title { get; set; }
}
