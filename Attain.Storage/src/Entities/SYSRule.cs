/*
 * Defines a rule that ties an event type and an optional condition string to an optional job, with
 * Immediate, Active and RuleType settings, and links it to who, individuals and actions through
 * join collections. Creating history copies only the scalar columns; join rows such as SYSRulToAct
 * keep their own history.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class SYSRule : VersionableWithHistory<SYSRuleHistory>
{
  public override int Id { get; set; }
  [ForeignKey("EventType")]
  public int EventTypeId { get; set; }
  public virtual REFEventType EventType { get; set; }
  public string EventCondition { get; set; }
  /// <summary>
  /// JobId is nullable, so a rule can exist without a job.
  /// </summary>
  [ForeignKey("Job")]
  public int? JobId { get; set; }
  public virtual SYSJob Job { get; set; }
  public bool Immediate { get; set; }
  public bool Active { get; set; }
  public RuleType Type { get; set; }

  public virtual ICollection<RULEvtToWho> RuleToWho { get; set; } //the who's assigned to this rule

  public virtual ICollection<RULEvtToInd> RuleToInd { get; set; }

  public virtual ICollection<SYSRulToAct> RuleToAction { get; set; }

  public override int GetRecordId()
  {
    return Id;
  }

  protected override void OnCreateHistory(SYSRuleHistory history)
  {
    history.Id = Id;
    history.EventTypeId = EventTypeId;
    history.EventCondition = EventCondition;
    history.JobId = JobId;
    history.Immediate = Immediate;
    history.Active = Active;
    history.Type = Type;
  }
}

public class SYSRuleHistory : History
{
  public int Id { get; set; }
  /// <summary>
  /// Unlike the other history types here, this one keeps a foreign key and navigation to the event
  /// type, so each history row is tied to a REFEventType record.
  /// </summary>
  [ForeignKey("EventType")]
  public int EventTypeId { get; set; }
  public virtual REFEventType EventType { get; set; }
  public string EventCondition { get; set; }
  public int? JobId { get; set; }
  public bool Immediate { get; set; }
  public bool Active { get; set; }
  public RuleType Type { get; set; }

  public override void SetRecordId(int id)
  {
    Id = id;
  }
}
