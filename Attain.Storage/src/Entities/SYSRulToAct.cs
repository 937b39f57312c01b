/*
 * Defines a join record linking one SYSRule to one REFAction, with a history type that copies the
 * id, rule id and action id.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class SYSRulToAct : VersionableWithHistory<SYSRulToActHistory>
{
  public override int Id { get; set; }
  [ForeignKey("Rule")]
  public int RuleId { get; set; }
  public virtual SYSRule Rule { get; set; }
  [ForeignKey("Action")]
  public int ActionId { get; set; }
  public virtual REFAction Action { get; set; }

  public override int GetRecordId()
  {
    return Id;
  }

  protected override void OnCreateHistory(SYSRulToActHistory history)
  {
    history.Id = Id;
    history.RuleId = RuleId;
    history.ActionId = ActionId;
  }
}

public class SYSRulToActHistory : History
{
  public int Id { get; set; }
  /// <summary>
  /// The history keeps plain ids with no navigations, so it does not load the rule or the action.
  /// </summary>
  public int RuleId { get; set; }
  public int ActionId { get; set; }

  public override void SetRecordId(int id)
  {
    Id = id;
  }
}
