using Attain.Module.Help.Contract;
using Attain.Storage.Contract;
using Attain.Storage.Contract.Models;

namespace Attain.Module.Help.Storage.Entities;

public class HelpTag : SharedVersionable
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Slug { get; set; }
}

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
