/*
 * Base for notification actions; Type names the kind of action.
 */
namespace Attain.Contract.Models;

public class NotificationActionTileModel
{
    public string Type { get; set; } = null!;
}
