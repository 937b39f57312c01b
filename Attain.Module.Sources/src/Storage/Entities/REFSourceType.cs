/*
 * Versioned reference entry for a source type, holding a title, an optional internal reference, a
 * description, an active flag and a sort order. GetRecordId exposes Id to the versioning base, and
 * OnCreateHistory copies all six fields into a REFSourceTypeHistory row.
 */
using Attain.Storage.Contract;


namespace Attain.Module.Sources.Storage.Entities;

public class REFSourceType : SharedVersionableWithHistory<REFSourceTypeHistory, int> {
    public int Id { get; set; }

    public string Title { get; set; }

    public string? InternalRef { get; set; }

    public string? Description { get; set; }

    public bool Active { get; set; }

    public int Order { get; set; }

    public override int GetRecordId() {
        return Id;
    }

    protected override void OnCreateHistory(REFSourceTypeHistory history) {
        history.Id = Id;
        history.Title = Title;
        history.InternalRef = InternalRef;
        history.Description = Description;
        history.Active = Active;
        history.Order = Order;
    }
}
