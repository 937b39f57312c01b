/*
 * Defines a versioned record that holds only InternalRef and Title besides its key, plus its
 * history class. GetRecordId reports Id, OnCreateHistory copies Id, InternalRef and Title, and
 * SetRecordId writes the same Id property.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class REFWho : VersionableWithHistory<REFWhoHistory>
{
    public override int Id { get; set; }
    public string InternalRef { get; set; }
    public string Title { get; set; }

    public override int GetRecordId()
    {
        return Id;
    }

    protected override void OnCreateHistory(REFWhoHistory history)
    {
        history.Id = Id;
        history.InternalRef = InternalRef;
        history.Title = Title;
    }
}

public class REFWhoHistory : History
{
    public int Id { get; set; }
    public string? InternalRef { get; set; }
    public string? Title { get; set; }

    public override void SetRecordId(int id) { Id = id; }
}
