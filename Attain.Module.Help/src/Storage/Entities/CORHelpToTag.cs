/*
 * Join entity linking a CORHelp row to a HelpTag through HelpId and TagId. Its OnCreateLinkHistory
 * override copies both ids into the link history row it receives.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.Help.Storage.Entities;

public class CORHelpToTag : SharedLinkWithHistory<CORHelpToTagHistory>
{
    [ForeignKey(nameof(Help))]
    public int HelpId { get; set; }

    [ForeignKey(nameof(Tag))]
    public int TagId { get; set; }

    public virtual CORHelp Help { get; set; }

    public virtual HelpTag Tag { get; set; }

    protected override void OnCreateLinkHistory(CORHelpToTagHistory history)
    {
        history.HelpId = HelpId;
        history.TagId = TagId;
    }
}
