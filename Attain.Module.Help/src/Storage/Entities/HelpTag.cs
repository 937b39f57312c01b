/*
 * Versioned tag entity whose GetRecordId returns Id; OnCreateHistory copies title and slug into
 * the history row.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

public class HelpTag : SharedVersionableWithHistory<HelpTagHistory>
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Slug { get; set; }

    public override int GetRecordId() => Id;

    protected override void OnCreateHistory(HelpTagHistory history)
    {
        history.Title = Title;
        history.Slug = Slug;
    }
}
