/*
 * Maps a stored help category to its contract model field by field, copying ID, title, slug,
 * description and the Special flag.
 */
using Attain.Module.Help.Contract;
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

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
