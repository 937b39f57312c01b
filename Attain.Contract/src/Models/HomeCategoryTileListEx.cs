/*
 * Prunes home-page tiles, categories and sections, dropping nulls and empty entries at each level
 * and sorting what remains by Order.
 */
namespace Attain.Contract.Models;

public static class HomeCategoryTileListEx
{
    /// <summary>
    /// A counter tile survives only with a non-null count that is non-zero, or zero with "**Open**"
    /// in its title; other tile types always stay. A counter titled "Tasks" with Count 0 is
    /// dropped.
    /// </summary>
    public static List<HomeCategoryTileModel> Filter(this List<HomeCategoryTileModel> source) {
        return source
            .Where(x => x != null && ((x.Type == "counter" && x.Count != null && (x.Count != 0 || x.Title.Contains("**Open**"))) || (x.Type != "counter")))
            .OrderBy(x => x.Order).ToList();
    }
    
    /// <summary>
    /// Only checks that a category has tiles, so the tile filter has to run first for categories
    /// whose tiles were all removed to disappear.
    /// </summary>
    public static List<HomeCategoryModel> Filter(this List<HomeCategoryModel> source) {
        return source
            .Where(x => x != null && x.Tiles != null && x.Tiles.Count > 0)
            .OrderBy(x => x.Order).ToList();
    }
    
    public static List<HomeSectionModel> Filter(this List<HomeSectionModel> source) {
        return source
            .Where(x => x != null && x.Categories != null && x.Categories.Count > 0)
            .OrderBy(x => x.Order).ToList(); 
    }
}
