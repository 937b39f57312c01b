/*
 * Reuses NotificationNavigationActionModel's members unchanged under its own type name.
 */
namespace Attain.Contract.Models
{
    using Attain.Contract.Enums;
    
    public class SuggestionNavigationActionTileModel : NotificationNavigationActionModel
    {
    }
}
