/*
 * Versioned category entity whose GetRecordId returns Id. OnCreateHistory copies title, slug,
 * special flag and description into the history row it receives, without setting that row's Id.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

public class HelpCategory : SharedVersionableWithHistory<HelpCategoryHistory>
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Slug { get; set; }
    public bool Special { get; set; }
    public string Description { get; set; }

    public override int GetRecordId() => Id;

    protected override void OnCreateHistory(HelpCategoryHistory history)
    {
        history.Title = Title;
        history.Slug = Slug;
        history.Special = Special;
        history.Description = Description;
    }
}
