/*
 * Versioned reference entry for a source authority, holding a title, an optional internal
 * reference, a rank, a description and an active flag. GetRecordId exposes Id to the versioning
 * base, and OnCreateHistory copies all six fields into a REFSourceAuthorityHistory row.
 */
using Attain.Storage.Contract;


namespace Attain.Module.Sources.Storage.Entities;

public class REFSourceAuthority : SharedVersionableWithHistory<REFSourceAuthorityHistory, int> {
    public int Id { get; set; }

    public string Title { get; set; }

    public string? InternalRef { get; set; }

    public int Rank { get; set; }

    public string? Description { get; set; }

    public bool Active { get; set; }

    public override int GetRecordId() {
        return Id;
    }

    protected override void OnCreateHistory(REFSourceAuthorityHistory history) {
        history.Id = Id;
        history.Title = Title;
        history.InternalRef = InternalRef;
        history.Rank = Rank;
        history.Description = Description;
        history.Active = Active;
    }
}
