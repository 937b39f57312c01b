/*
 * Defines a password reset record tied to one account by AccountId, holding a Guid string and an
 * Expires time, plus a history type; creating history copies the account, Guid and expiry.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class SYSPasswordReset: VersionableWithHistory<SYSPasswordResetHistory>
{
  public override int Id { get; set; }
  [ForeignKey("Account")]
  public int AccountId { get; set; }
  public virtual CORAccount Account { get; set; }
  public string Guid { get; set; }
  public DateTime Expires { get; set; }

  public override int GetRecordId()
  {
    return Id;
  }

  protected override void OnCreateHistory(SYSPasswordResetHistory history)
  {
    history.AccountId = AccountId;
    history.Guid = Guid;
    history.Expires = Expires;
  }
}

public class SYSPasswordResetHistory: History
{
  public int Id { get; set; }
  /// <summary>
  /// The history copy keeps AccountId as a plain int with no navigation to the account.
  /// </summary>
  public int AccountId { get; set; }
  public string Guid { get; set; }
  public DateTime Expires { get; set; }

  public override void SetRecordId(int id)
  {
    Id = id;
  }
}
