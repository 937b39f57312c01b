/*
 * A link type with a title, a title for each linked side, an internal id, active and default
 * flags, and the two subjects it links.
 */
using System.ComponentModel.DataAnnotations;

namespace Attain.Contract.Models;

public class LinkTypeModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string LinkedTitle1 { get; set; }
    public string LinkedTitle2 { get; set; }

    public int InternalId { get; set; }

    public bool Active { get; set; }

    public bool Default { get; set; }

    public string Subject1 { get; set; }
    public string Subject2 { get; set; }
}
