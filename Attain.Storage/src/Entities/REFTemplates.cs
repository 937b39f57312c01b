/*
 * Defines a versioned template with a Header and Content, plus its history class. GetRecordId
 * reports the entity's Id. OnCreateHistory copies Id, InternalRef, Header and Content into
 * REFTemplateHistory, whose nullable strings accept a null header or body, and SetRecordId writes
 * the same Id.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class REFTemplate : VersionableWithHistory<REFTemplateHistory>
{
    public override int Id { get; set; }
    public string InternalRef { get; set; }
    public string Header { get; set; }
    public string Content { get; set; }

    public override int GetRecordId()
    {
        return Id;
    }

    protected override void OnCreateHistory(REFTemplateHistory history)
    {
        history.Id = Id;
        history.InternalRef = InternalRef;
        history.Header = Header;
        history.Content = Content;
    }
}

public class REFTemplateHistory : History
{
    public int Id { get; set; }
    public string? InternalRef { get; set; }
    public string? Header { get; set; }
    public string? Content { get; set; }
    public override void SetRecordId(int id) { Id = id; }
}
