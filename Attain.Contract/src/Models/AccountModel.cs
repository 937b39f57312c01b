/*
 * Carries an account's data on top of AccountBasicModel: credentials and activation flags, the
 * linked individual and identity, site and version requirements, storage mode, lock and go-live
 * dates, API entries and licenses. Through IModelWithPassword it exposes AccPassword and the name
 * of that property.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class AccountModel : AccountBasicModel, IModelWithPassword
{
    public string AccPassword { get; set; }
    public bool Active { get; set; }
    public bool PasswordTemporary { get; set; }
    public string IndividualTitle { get; set; }
    public string IndividualShortTitle { get; set; }
    public bool IndividualActive { get; set; }
    public int RoleId { get; set; }
    public Guid RemoteAccountUID { get; set; }
    public string InternalId { get; set; }
    public bool IdentityActive { get; set; }
    public string IndividualFirstName { get; set; }
    public bool IdentityExclusive { get; set; }
    public string Identity { get; set; }
    public Guid SiteGUID { get; set; }
    public string RequiredVersion { get; set; }
    public bool RequiredUpdate { get; set; }
    public LocalStorageMode Mode { get; set; }

    public bool IgnoreEtl { get; set; }

    public DateTime? ManualLockTime { get; set; }
    public DateTime? LiveDate { get; set; }
    public bool LiveDateRequiresApproval { get; set; }

    /// <summary>
    /// Explicit implementation, so these are reached only through an IModelWithPassword reference.
    /// nameof keeps PropertyName equal to "AccPassword" if the property is renamed.
    /// </summary>
    string IModelWithPassword.Password { get => AccPassword; }
    string IModelWithPassword.PropertyName { get => nameof(AccPassword); }

    public Dictionary<string, string> Apis { get; set; }
    /// <summary>
    /// Licenses starts as an empty list, so a new instance can be enumerated without a null check.
    /// Apis has no initializer and stays null until it is set.
    /// </summary>
    public IList<LicenseItemModel> Licenses { get; set; } = new List<LicenseItemModel>();

}
