/*
 * Binds an identity string to one account and one authenticator, with active and exclusive flags,
 * and keeps a history of that binding. Both foreign keys are non-nullable ints, so every identity
 * references an account and an authenticator.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class AccountIdentity : VersionableWithHistory<AccountIdentityHistory>
{
    public override int Id { get; set; }

    public string Identity { get; set; }
    public bool Active { get; set; }
    public bool Exclusive { get; set; }

    /// <summary>
    /// nameof ties the attribute to the navigation property, so renaming Account or Authenticator
    /// keeps the foreign-key link correct at compile time.
    /// </summary>
    [ForeignKey(nameof(Account))] public int AccountId { get; set; }
    [ForeignKey(nameof(Authenticator))] public int AuthenticatorId { get; set; }

    public virtual CORAccount Account { get; set; }
    public virtual AccountAuthenticator Authenticator { get; set; }

    /// <summary>
    /// Only the foreign-key ids are copied, not the navigation objects. Id is left to SetRecordId.
    /// </summary>
    protected override void OnCreateHistory(AccountIdentityHistory history)
    {
        history.Identity = Identity;
        history.AccountId = AccountId;
        history.AuthenticatorId = AuthenticatorId;
        history.Active = Active;
        history.Exclusive = Exclusive;
    }
}

public class AccountIdentityHistory : History
{
    public int Id { get; set; }

    public string Identity { get; set; }
    public bool Active { get; set; }
    public bool Exclusive { get; set; }

    public int AccountId { get; set; }
    public int AuthenticatorId { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
