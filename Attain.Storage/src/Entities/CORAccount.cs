/*
 * Holds a sign-in account: login and password, temporary-password and expiry fields, sign-in
 * failure and lockout timestamps, MFA fields, ETL flags, a RaldedexStatus and a go-live date. The
 * account is linked to an optional CORInd and a required SECRole. OnCreateHistory copies every
 * scalar and foreign-key property except Id into CORAccountHistory, so each snapshot also carries
 * Password and MfaSecret exactly as stored on the entity.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Attain.Contract.Enums;

namespace Attain.Storage.Entities;

public class CORAccount : VersionableWithHistory<CORAccountHistory>
{
    public override int Id { get; set; }

    public string Login { get; set; }
    public string Password { get; set; }
    public bool PasswordTemporary { get; set; }
    public DateTime? PasswordExpire { get; set; }
    public bool Active { get; set; }
    public bool IgnoreEtl { get; set; }
    public bool EtlIssue { get; set; }
    public string Highlights { get; set; }
    public DateTime? RemindLater { get; set; }
    public Guid UniqueId { get; set; }
    public DateTime? FailedSignInAttemptTime { get; set; }
    public int FailedSignInAttempts { get; set; }
    public DateTime? LockoutStartTime { get; set; }
    public bool PermanentLockout { get; set; }
    public string MfaSecret { get; set; }
    public DateTime? MfaAttemptTime { get; set; }
    public bool MfaConfigured { get; set; }
    public DateTime? ManualLockTime { get; set; }
    public RaldedexStatus RaldedexStatus { get; set; }
    public DateTime? LiveDate { get; set; }
    public bool LiveDateRequiresApproval { get; set; }


    /// <summary>
    /// Nullable, so an account can exist without a CORInd. RoleId below is non-nullable, so every
    /// account has a SECRole.
    /// </summary>
    [ForeignKey(nameof(Ind))]
    public int? IndId { get; set; }

    [ForeignKey(nameof(Role))]
    public int RoleId { get; set; }

    public virtual CORInd Ind { get; set; }
    public virtual SECRole Role { get; set; }

    /// <summary>
    /// Any property added to CORAccount must be added both here and to CORAccountHistory, or
    /// history rows will lack it. The navigation objects Ind and Role are not copied, only their
    /// ids, and Id is left to SetRecordId.
    /// </summary>
    protected override void OnCreateHistory(CORAccountHistory history)
    {
        history.Login = Login;
        history.Password = Password;
        history.Active = Active;
        history.IndId = IndId;
        history.RoleId = RoleId;
        history.IgnoreEtl = IgnoreEtl;
        history.EtlIssue = EtlIssue;
        history.Highlights = Highlights;
        history.RemindLater = RemindLater;
        history.UniqueId = UniqueId;
        history.FailedSignInAttemptTime = FailedSignInAttemptTime;
        history.FailedSignInAttempts = FailedSignInAttempts;
        history.LockoutStartTime = LockoutStartTime;
        history.PermanentLockout = PermanentLockout;
        history.MfaSecret = MfaSecret;
        history.MfaAttemptTime = MfaAttemptTime;
        history.MfaConfigured = MfaConfigured;
        history.PasswordTemporary = PasswordTemporary;
        history.PasswordExpire = PasswordExpire;
        history.ManualLockTime = ManualLockTime;
        history.RaldedexStatus = RaldedexStatus;
        history.LiveDate = LiveDate;
        history.LiveDateRequiresApproval = LiveDateRequiresApproval;
    }
}

public class CORAccountHistory : History
{
    public int Id { get; set; }

    public string Login { get; set; }
    public string Password { get; set; }
    /// <summary>
    /// PasswordTemporary, UniqueId, IgnoreEtl, EtlIssue and MfaConfigured are nullable here but not
    /// on the entity. Rows written by OnCreateHistory always have a value in these columns, but
    /// readers of history must still handle null because the column types allow it.
    /// </summary>
    public bool? PasswordTemporary { get; set; }
    public DateTime? PasswordExpire { get; set; }
    public bool Active { get; set; }
    public int? IndId { get; set; }
    public int RoleId { get; set; }
    public Guid? UniqueId { get; set; }
    public bool? IgnoreEtl { get; set; }
    public bool? EtlIssue { get; set; }
    public string Highlights { get; set; }
    public DateTime? RemindLater { get; set; }
    public DateTime? FailedSignInAttemptTime { get; set; }
    public int FailedSignInAttempts { get; set; }
    public DateTime? LockoutStartTime { get; set; }
    public bool PermanentLockout { get; set; }
    public string MfaSecret { get; set; }
    public DateTime? MfaAttemptTime { get; set; }
    public bool? MfaConfigured { get; set; }
    public DateTime? ManualLockTime { get; set; }
    public RaldedexStatus RaldedexStatus { get; set; }
    public DateTime? LiveDate { get; set; }
    public bool LiveDateRequiresApproval { get; set; }


    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
