/*
 * Describes what a tile does: an action type with optional layout, popup, favorite reference, item
 * id and section; ItemId is null when no item applies.
 */
namespace Attain.Contract.Models;

public class HomeCategoryTileActionModel
{
    public string Type { get; set; }

    public string Layout { get; set; }
    public string Popup { get; set; }
    public string FavoriteRef { get; set; }
    public int? ItemId { get; set; }
    public string Section { get; set; }
}
