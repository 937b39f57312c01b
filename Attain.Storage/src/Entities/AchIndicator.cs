/*
 * Models a titled indicator with a due date and a status, linked to Ach records and to notes
 * through join entities, and snapshots its scalar values to history. Both collections start as
 * empty lists, so links can be added without null checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class AchIndicator : VersionableWithHistory<AchIndicatorHistory>
{
    public override int Id { get; set; }

    public string Title { get; set; }
    public DateTime DueDate { get; set; }

    [ForeignKey(nameof(Status))]
    public int StatusId { get; set; }

    public virtual REFStatus Status { get; set; }


    public virtual ICollection<CORAchToAchIndicator> AchToIndicator { get; set; } =
        new List<CORAchToAchIndicator>();

    public virtual ICollection<AchIndicatorToNote> IndicatorToNote { get; set; } =
        new List<AchIndicatorToNote>();

    public override int GetRecordId()
    {
        return Id;
    }


    /// <summary>
    /// Title, DueDate and StatusId are copied; Id comes through SetRecordId.
    /// </summary>
    protected override void OnCreateHistory(AchIndicatorHistory history)
    {
        history.Title = Title;
        history.DueDate = DueDate;
        // Prefers the loaded Status navigation over the raw key. With StatusId 3 but Status set to
        // a status whose Id is 5, history records 5; when Status is null, StatusId is used.
        history.StatusId = Status?.Id ?? StatusId;
    }
}

public class AchIndicatorHistory : History
{
    public int Id { get; set; }

    public string Title { get; set; }
    public DateTime DueDate { get; set; }
    public int StatusId { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
