/*
 * History snapshot of REFSourceAuthority, in which Rank and Active are nullable. SetRecordId
 * writes the given record id into Id.
 */
using Attain.Storage.Contract;


namespace Attain.Module.Sources.Storage.Entities;

public class REFSourceAuthorityHistory : SharedHistory<int> {
    public int Id { get; set; }

    public string Title { get; set; }

    public string? InternalRef { get; set; }

    public int? Rank { get; set; }

    public string? Description { get; set; }

    public bool? Active { get; set; }

    public override void SetRecordId(int id) {
        Id = id;
    }
}
