/*
 * A layout entry: title, internal name and web controller URL.
 */
namespace Attain.Contract.Models;

public class LayoutItemModel
{
    public string Title { get; set; }
    public string InternalName { get; set; }
    public string WebControllerUrl { get; set; }
}
