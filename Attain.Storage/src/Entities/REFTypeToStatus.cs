/*
 * Joins an item type to a status, and OnCreateLinkHistory copies both keys into
 * REFTypeToStatusHistory.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class REFTypeToStatus : LinkWithHistory<REFTypeToStatusHistory>
{
    [ForeignKey("ItemType")]
    public int TypeId { get; set; }
    public virtual REFType ItemType { get; set; }

    [ForeignKey("Status")]
    public int StatusId { get; set; }
    public virtual REFStatus Status { get; set; }


    protected override void OnCreateLinkHistory(REFTypeToStatusHistory history)
    {
        history.TypeId = TypeId;
        history.StatusId = StatusId;
    }
}

public class REFTypeToStatusHistory : LinkHistory
{
    public int TypeId { get; set; }

    public int StatusId { get; set; }

    /// <summary>
    /// Writes the given id into the Id inherited from LinkHistory, since this class declares no Id
    /// of its own.
    /// </summary>
    public override void SetRecordId(int id) { base.Id = id; }
}
