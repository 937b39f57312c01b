using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Tracks source changes for audit. Version 2 schema.
/// </summary>
public class SOUSourceHistory : SharedHistory<int>
{
    /// <summary>Database generated unique primary key.</summary>
    public int Id { get; set; }

    /// <summary>Editor provided title.</summary>
    public string? Title { get; set; }

    /// <summary>Reasoning why this source is important.</summary>
    public string? Description { get; set; }

    /// <summary>Source type at time of save.</summary>
    public int? SourceTypeId { get; set; }

    /// <summary>Source status at time of save.</summary>
    public int? StatusId { get; set; }

    /// <summary>Authority level at time of save.</summary>
    public int? AuthorityLevelId { get; set; }

    /// <summary>When accepted.</summary>
    public DateTime? AcceptedAt { get; set; }

    /// <summary>Account that accepted.</summary>
    public int? AcceptedBy { get; set; }

    /// <summary>
    /// Sets the record identifier.
    /// </summary>
    /// <param name="id">The source id.</param>
    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
