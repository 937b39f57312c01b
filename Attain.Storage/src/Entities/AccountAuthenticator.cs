/*
 * Holds an authenticator record (title, authentication type, single-sign-on type, active and
 * default flags) together with its history counterpart. OnCreateHistory copies the five business
 * fields into an AccountAuthenticatorHistory. Id is not copied there and reaches the history only
 * through SetRecordId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class AccountAuthenticator : VersionableWithHistory<AccountAuthenticatorHistory>
{
    public override int Id { get; set; }
    public string Title { get; set; }
    public AuthType Authentication { get; set; }
    public SingleSignOnType SingleSignOn { get; set; }
    public bool Active { get; set; }
    public bool Default { get; set; }

    /// <summary>
    /// Copies every field except Id. A field added to the entity stays out of history until it is
    /// added both here and to AccountAuthenticatorHistory.
    /// </summary>
    protected override void OnCreateHistory(AccountAuthenticatorHistory history)
    {
        history.Title = Title;
        history.Authentication = Authentication;
        history.SingleSignOn = SingleSignOn;
        history.Active = Active;
        history.Default = Default;
    }
}

public class AccountAuthenticatorHistory : History
{
    public int Id { get; set; }
    public string Title { get; set; }
    public AuthType Authentication { get; set; }
    public SingleSignOnType SingleSignOn { get; set; }
    public bool Active { get; set; }
    public bool Default { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
