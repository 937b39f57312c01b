/*
 * A navigation action with an optional layout and an optional filter favorite id.
 */
namespace Attain.Contract.Models;

public class NotificationNavigationActionModel : NotificationActionTileModel
{
    public string? Layout { get; set; }
    public int? FilterFavoriteId { get; set; }
}
