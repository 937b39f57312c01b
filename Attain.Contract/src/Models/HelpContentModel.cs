/*
 * One help content entry: its internal reference, its content text, the format that text is in,
 * and the resources attached to it.
 */
using System.Collections.Generic;
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class HelpContentModel
{
    public int Id { get; set; }

    public string InternalRef { get; set; }

    public string Content { get; set; }

    public HelpContentFormat Format { get; set; }

    public ICollection<HelpResourceItemModel> Resources { get; set; }
}
