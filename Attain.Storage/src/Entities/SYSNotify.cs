/*
 * Defines a notification record and its history copy: the record extends VersionableWithHistory,
 * reports its own Id as the record id, and copies its fields into a SYSNotifyHistory row on
 * request, which takes the id back through SetRecordId.
 */
using Attain.Storage.Contract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
  public class SYSNotify : VersionableWithHistory<SYSNotifyHistory>
  {
    public override int Id { get; set; }
    public string InternalRef { get; set; }
    public string Data { get; set; }
    public DateTime OccuredAt { get; set; }
    public bool Hidden { get; set; }

    [ForeignKey("Ach")]
    public int? AchId { get; set; }
    public virtual CORAch Ach { get; set; }

    public virtual ICollection<CORAccountToNotification> AccountToNotification { get; set; }

    public override int GetRecordId()
    {
      return Id;
    }

    protected override void OnCreateHistory(SYSNotifyHistory history)
    {
      history.Id = Id;
      history.InternalRef = InternalRef;
      history.Data = Data;
      // The entity spells the timestamp OccuredAt while the history spells it OccurredAt, so
      // renaming either side must keep this mapping in step.
      history.OccurredAt = OccuredAt;
      history.AchId = AchId;
      history.Hidden = Hidden;
    }
  }

  public class SYSNotifyHistory : History
  {
    public int Id { get; set; }
    public string InternalRef { get; set; }
    public string Data { get; set; }
    public DateTime OccurredAt { get; set; }
    public bool Hidden { get; set; }
    public int? AchId { get; set; }

    public override void SetRecordId(int id)
    {
      Id = id;
    }
  }
}
