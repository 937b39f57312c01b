/*
 * Adds an item id and item type to the hyperlink fields.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class HyperlinkModel : HyperlinkItemModel
{
    public int ItemId { get; set; }
    public string ItemType { get; set; }
}
