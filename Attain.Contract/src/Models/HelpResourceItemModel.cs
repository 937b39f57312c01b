/*
 * Lists a help resource by id, required internal reference and size.
 */
namespace Attain.Contract.Models;

public class HelpResourceItemModel
{
    public int Id { get; set; }

    public required string InternalRef { get; set; }

    public long Size { get; set; }
}
