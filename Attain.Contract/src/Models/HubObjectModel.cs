/*
 * Extends the item summary with icon and subtitle, a warning flag, state text, synchronized fields
 * and actions.
 */
namespace Attain.Contract.Models;

public class HubObjectModel : HubObjectItemModel
{
    public string Icon { get; set; }

    public string Subtitle { get; set; }

    public bool Warning { get; set; }

    public string State { get; set; }

    public HubObjectSynchronizedFieldModel[] SynchronizedFields { get; set; }

    public HubObjectActionModel[] Actions { get; set; }
}
