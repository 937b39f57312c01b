/*
 * Defines a versioned suggestion and its history class. GetRecordId reports the entity's Id, and
 * OnCreateHistory copies Id, InternalRef, Title and Active into REFSuggestionHistory. SetRecordId
 * writes that same Id property, so the later of the two assignments wins.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class REFSuggestion : VersionableWithHistory<REFSuggestionHistory>
{
    public override int Id { get; set; }
    public string InternalRef { get; set; }
    public string Title { get; set; }
    public bool Active { get; set; }

    public override int GetRecordId()
    {
        return Id;
    }

    protected override void OnCreateHistory(REFSuggestionHistory history)
    {
        history.Id = Id;
        history.InternalRef = InternalRef;
        history.Title = Title;
        history.Active = Active;
    }
}

public class REFSuggestionHistory : History
{
    public int Id { get; set; }
    public string? InternalRef { get; set; }
    public string? Title { get; set; }
    public bool Active { get; set; }

    public override void SetRecordId(int id) { Id = id; }
}
