/*
 * History row for a help-to-tag link, holding only the two linked ids.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

public class CORHelpToTagHistory : SharedLinkHistory
{
    public int HelpId { get; set; }
    public int TagId { get; set; }
}
