/*
 * Describes the current account context, which may be a proxy: IsProxy is true whenever
 * NonProxyAccount is set. The IdentityName, license and admin properties are all derived from Id,
 * IndividualId, Name, RoleId and NonProxyAccount.
 */
using System;

namespace Attain.Contract.Models;

public class AccountContextModel
{
    public int Id { get; set; }
    public string Role { get; set; } = "None";

    public Guid UniqueId { get; set; }

    public string Name { get; set; }
    public string Title { get; set; }
    public string ShortTitle { get; set; }

    public string IdentityName {
        get {
            if(Id > 0) {
                if(NonProxyAccount != null) {
                    // Id 7 with a non-proxy account 3 gives "acc-7|nonproxy-3"; Id 7 alone gives
                    // "acc-7".
                    return $"{$"acc-{Id}"}|nonproxy-{NonProxyAccount.Id}";
                } else {
                    return $"acc-{Id}";
                }
            } else if(IndividualId > 0 && NonProxyAccount != null) {
                // Id 0 with IndividualId 12 and a non-proxy account 3 gives "ind-12|nonproxy-3";
                // any other combination throws, so read this only for those cases.
                return $"ind-{IndividualId}|nonproxy-{NonProxyAccount.Id}";
            } else {
                throw new Exception("Invalid Identity Name");
            }
        }
    }

    public int RoleId { get; set; }
    /// <summary>
    /// Admin status comes only from RoleId 1, not from the Role text.
    /// </summary>
    public bool IsAdmin => RoleId == 1;
    public string LicenseAccName {
        get {
            // A proxy with no own account (Id 0) reports the non-proxy account's name.
            return (IsProxy && Id == 0) ? NonProxyAccount?.Name : Name;
        }
    }

    public bool UsingNonProxyLicense
    {
        get
        {
            // Decided by a null Name rather than by Id, so it can differ from the LicenseAccName
            // choice.
            return Name == null && NonProxyAccount != null;
        }
    }

    public bool IsProxy => NonProxyAccount != null;
    public AccountContextModel NonProxyAccount { get; set; }

    public int IndividualId { get; set; }
    public bool IndividualActive { get; set; }
    public string IndividualFirstName { get; set; }
    public string ThemeLink { get; set; }
}
