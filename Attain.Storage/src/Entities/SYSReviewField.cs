/*
 * Defines a review field record with title, type, ordering and flags that owns a collection of
 * SYSReviewValue rows, plus its history type; creating history copies the field's scalar settings
 * but not its values, which keep their own history.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class SYSReviewField: VersionableWithHistory<SYSReviewFieldHistory>
{
  public override int Id { get; set; }
  public string InternalRef { get; set; }
  public string Title { get; set; }
  public int Type { get; set; }
  public bool Active { get; set; }
  public string Target { get; set; }
  public bool Reusable { get; set; }
  /// <summary>
  /// Order is a plain int column, and nothing here keeps it unique among fields.
  /// </summary>
  public int Order { get; set; }

  /// <summary>
  /// Values is the inverse side of SYSReviewValue.FieldId, so each value row points back to this
  /// field.
  /// </summary>
  public virtual ICollection<SYSReviewValue> Values { get; set; }

  public override int GetRecordId()
  {
    return Id;
  }

  protected override void OnCreateHistory(SYSReviewFieldHistory history)
  {
    history.InternalRef = InternalRef;
    history.Title = Title;
    history.Type = Type;
    history.Active = Active;
    history.Target = Target;
    history.Reusable = Reusable;
    history.Order = Order;
  }
}

public class SYSReviewFieldHistory: History
{
  public int Id { get; set; }
  public string InternalRef { get; set; }
  public string Title { get; set; }
  public int Type { get; set; }
  public bool Active { get; set; }
  public string Target { get; set; }
  public bool Reusable { get; set; }
  public int Order { get; set; }

  public override void SetRecordId(int id)
  {
    Id = id;
  }
}
