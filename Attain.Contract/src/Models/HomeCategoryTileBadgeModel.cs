/*
 * A tile badge made of a background value and a title.
 */
namespace Attain.Contract.Models;
public class HomeCategoryTileBadgeModel
{
    public string Background { get; set; }
    public string Title { get; set; }
}
