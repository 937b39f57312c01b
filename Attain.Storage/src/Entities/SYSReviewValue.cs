/*
 * Defines a single review value string belonging to one SYSReviewField through FieldId, with a
 * history type that copies the value and the field id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class SYSReviewValue: VersionableWithHistory<SYSReviewValueHistory>
{
  public override int Id { get; set; }
  public string Value { get; set; }

  /// <summary>
  /// The attribute binds FieldId to the Field navigation, so Entity Framework uses it as the
  /// foreign key.
  /// </summary>
  [ForeignKey("Field")]
  public int FieldId { get; set; }

  public virtual SYSReviewField Field { get; set; }

  public override int GetRecordId()
  {
    return Id;
  }

  protected override void OnCreateHistory(SYSReviewValueHistory history)
  {
    history.Value = Value;
    history.FieldId = FieldId;
  }
}

public class SYSReviewValueHistory: History
{
  public int Id { get; set; }
  public string Value { get; set; }
  public int FieldId { get; set; }

  public override void SetRecordId(int id)
  {
    Id = id;
  }
}
