/*
 * Links a chat, by ChatId, to an item, by IndId, carrying its title and status, with the link type
 * held both as an id and as a label.
 */
using Attain.Contract.Models;

namespace Attain.Module.AI.Contract.Models;

public class ChatIndLinkModel
{
    public int Id { get; set; }
    public int ChatId { get; set; }
    public int IndId { get; set; }
    public string Title { get; set; } = string.Empty;
    public StaItemModel Status { get; set; }
    public int LinkTypeId { get; set; }

    public string LinkType { get; set; } = string.Empty;
}
