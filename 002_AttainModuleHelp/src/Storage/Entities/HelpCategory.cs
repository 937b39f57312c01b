using Attain.Module.Help.Contract;
using Attain.Storage.Contract;
using Attain.Storage.Contract.Models;

namespace Attain.Module.Help.Storage.Entities;

public class HelpCategory : SharedVersionable
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Slug { get; set; }
    public bool Special { get; set; }
    public string Description { get; set; }
}

public static class HelpCategoryExtensions
{
    public static HelpCategoryModel ToModel(this HelpCategory entity)
    {
        return new HelpCategoryModel
        {
            id = entity.Id,
            title = entity.Title,
            slug = entity.Slug,
            description = entity.Description,
            special = entity.Special
        };
    }
}
