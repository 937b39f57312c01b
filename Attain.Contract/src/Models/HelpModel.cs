/*
 * HelpModel maps string keys to inline help and view help entries. ViewName and InlineRef are
 * required members, so any object initializer for those types must set them.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class HelpModel
{
    public IDictionary<string, InlineHelpModel> InlinesHelp { get; set; }

    public IDictionary<string, ViewHelpModel> ViewsHelp { get; set; }
}

public class ViewHelpModel
{
    public int HelpId { get; set; }

    public required string ViewName { get; set; }
}

public class InlineHelpModel
{
    public string Icon { get; set; }

    public required string InlineRef { get; set; }

    public HelpContentModel Content { get; set; }
}
