/*
 * Base tile fields: id, internal reference, title, active flag, description, and style and class
 * name strings.
 */
namespace Attain.Contract.Models;

public class HomeTileModel
{
    public int Id { get; set; }

    public string InternalRef { get; set; }

    public string Title { get; set; }

    public bool Active { get; set; }

    public string Description { get; set; }

    public string Style { get; set; }

    public string ClassName { get; set; }
}
