/*
 * Maps a stored help tag to its contract model, copying ID, title and slug.
 */
using Attain.Module.Help.Contract;
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

public static class HelpTagExtensions
{
    public static HelpTagModel ToModel(this HelpTag entity)
    {
        return new HelpTagModel
        {
            id = entity.Id,
            title = entity.Title,
            slug = entity.Slug
        };
    }
}
