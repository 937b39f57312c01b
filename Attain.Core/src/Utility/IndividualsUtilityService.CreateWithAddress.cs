/*
 * Creates an individual and everything attached to it in one pass: the person record, an
 * organization link, an optional department link, an optional account with its licenses, settings,
 * identity and external id, and links to other individuals. Validation, the duplicate login and
 * identity checks and the relationship-loop check all run before anything is added, so a rejected
 * model leaves the context untouched. Every new entity is only queued on the shared Db context
 * until the first SaveChangesAsync writes them together. Generated ids are read after that save,
 * both for the returned model and for the optional security-inheritance step. Any exception clears
 * the change tracker and is rethrown.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Messages;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Core.RaptorDB.Views;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Attain.Storage.Logging.Enums;
using Attain.Storage.Logging.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OtpNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility;





/// <summary>
/// Provides utility methods for individual-related operations.
/// </summary>
[ServiceExport(typeof(IIndividualsUtilityService), typeof(IUtilityService))]
public class IndividualsUtilityService(IBSAdminService adminUtil, ISecurityService securityUtil, IBSCoreService utilService) : UtilityService(adminUtil, securityUtil, utilService), IIndividualsUtilityService
{

    #region Methods



    /// <summary>
    /// Creates an individual with its address and contact information.
    /// </summary>
    /// <param name="ind">The individual item model to create.</param>
    /// <param name="indActive">Whether the individual gets the default active status.</param>
    /// <param name="recalcSecurity">Whether the security inheritance is recalculated.</param>
    /// <returns>The created individual item model.</returns>
    public async Task<IndItemModel> CreateIndWithAddress(IndItemModel ind, bool indActive, bool recalcSecurity)
    {
        // Validate model
        ind.Validate(Utility.AuthSettings.GetMinAccountPassword(), Utility.AuthSettings.EnforcePasswordComplexity(), Utility.AuthSettings.ValidatePasswordReuse);

        // Check for duplicate account and identity
        if (ind.HasLinkedAccount && ind.LinkedAccount != null)
        {
            // The login is trimmed and compared lower-cased against every existing account, so
            // "Jdoe " collides with an existing "jdoe". A blank or whitespace-only name skips the
            // check.
            if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.AccName?.Trim()))
            {
                var login = ind.LinkedAccount.AccName?.Trim();
                if (!string.IsNullOrWhiteSpace(login))
                    if (Db.Set<CORAccount>().Any(a => a.Login!.ToLower() == login!.ToLower()))
                        throw new AttainException($"'{login}' is already in use by another account.");
            }
            // The identity is checked against all identity rows regardless of authenticator. The
            // later check inside the single sign-on branch only looks within one authenticator.
            if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.Identity?.Trim()))
            {
                var identity = ind.LinkedAccount.Identity?.Trim();
                if (!string.IsNullOrWhiteSpace(identity))
                    if (Db.Set<AccountIdentity>().Any(a => a.Identity!.ToLower() == identity!.ToLower()))
                        throw new AttainException($"'{identity}' is already in use by another account identity.");
            }
        }

        // Verify the relationship loop won't cause a problem
        if (ind.IndLinks != null && await Utility.Links.RelationLoopExistsAsync<IndItemLinkedModel>(0, 0, "ind", ind.IndLinks)) throw new AttainException("The given relationship links would create a loop.");

        // These variables are declared outside the try block because the code after the catch and
        // the local functions at the end of the method read them. The list keeps each
        // person-to-person link created here so its ParentId and ChildId can be read once the
        // first save has filled them in.
        CORInd? corInd = null;
        CORAccount? corAcc = null;
        var corIndToInd = new List<CORIndToInd>();

        Utils.GenerateCidWithSpace();

        // With indActive set, the status is the default status for the "ind" subject, or else any
        // status of that subject. Otherwise it is the status whose InternalRef is "13". If no row
        // matches, the status is left null.
        var status = indActive
            ? Db.Set<REFStatus>().Include(x => x.Subject).FirstOrDefault(s => s.Subject!.InternalRef == "ind" && s.Default == true)
                ?? Db.Set<REFStatus>().Include(x => x.Subject).FirstOrDefault(s => s.Subject!.InternalRef == "ind")
            : Db.Set<REFStatus>().FirstOrDefault(x => x.InternalRef == "13");

        // Everything from here to the end of the security step runs inside this try block, so a
        // failure at any point reaches the catch that discards the pending changes.
        try
        {
            // Create Individual
            corInd = Db.Set<CORInd>().Add(new CORInd()
            {
                FirstName = ind.FirstName,
                MiddleName = ind.MiddleName.NullIfEmpty(),
                LastName = ind.LastName,
                PreferredName = ind.PreferredName.NullIfEmpty(),
                Prefix = ind.Prefix.NullIfEmpty(),
                Suffix = ind.Suffix.NullIfEmpty(),
                Status = status,
                ItemType = Db.Set<REFType>().FirstOrDefault(t => t.SubjectId == 2 && t.Default == true) ?? Db.Set<REFType>().FirstOrDefault(t => t.SubjectId == 2)
            }).Entity;

            // Link Individual to Organization and Role
            _ = Db.Set<CORIndToOrg>().Add(new CORIndToOrg()
            {
                Ind = corInd,
                OrgId = Db.Set<COROrg>().FirstOrDefault()!.Id,
                RoleId = Db.Set<SECRole>().FirstOrDefault(r => (int)r.Mask == 2)!.Id
            }).Entity;

            // A null Department makes this comparison null, which counts as false, so no
            // department link is made. The link uses the same mask-2 role as the organization
            // link.
            if (ind.Department?.Id > 0)
            {
                _ = Db.Set<CORIndToDepartment>().Add(new CORIndToDepartment()
                {
                    Ind = corInd,
                    DepartmentId = ind.Department.Id,
                    RoleId = Db.Set<SECRole>().FirstOrDefault(r => (int)r.Mask == 2)!.Id
                }).Entity;
            }
            // Create Account if Given
            if (ind.HasLinkedAccount && ind.LinkedAccount != null)
            {
                // An InternalId that is not a valid Guid leaves uniqueId as Guid.Empty, and the
                // account then gets a fresh Guid. For example, "abc" becomes a new random
                // UniqueId.
                Guid uniqueId = Guid.Empty;
                if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.InternalId))
                {
                    Guid.TryParse(ind.LinkedAccount.InternalId, out uniqueId);
                }

                // This setting only matters when the model supplies no LiveDate. In that case the
                // live date becomes the current UTC time if the setting is on, and null if it is
                // off.
                var autoSetLive = Db.Set<REFSetting>().GetSetting<bool>(x => x.SetAccLiveDateAuto);
                // Without a password, the account stores an empty string, gets no expiry date, and
                // has PasswordTemporary forced to false. The MFA secret is 20 random bytes in
                // Base32, which makes 32 characters.
                var hasPassword = !string.IsNullOrWhiteSpace(ind.LinkedAccount.AccPassword);
                corAcc = Db.Set<CORAccount>().Add(new CORAccount
                {
                    Login = ind.LinkedAccount.AccName?.Trim(),
                    Password = hasPassword ? Attain.Contract.Misc.PasswordHash.CreateHash(ind.LinkedAccount.AccPassword) : "",
                    PasswordExpire = hasPassword ? Utility.AuthSettings.GetNextPasswordExpireDate() : null,
                    PasswordTemporary = (hasPassword ? ind.LinkedAccount.PasswordTemporary : false),
                    Ind = corInd,
                    RoleId = 3,
                    Active = ind.LinkedAccount.Active,
                    IgnoreEtl = ind.LinkedAccount.IgnoreEtl,
                    MfaSecret = OtpNet.Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20)),
                    UniqueId = uniqueId == Guid.Empty ? Guid.NewGuid() : uniqueId,
                    ManualLockTime = ind.LinkedAccount.ManualLockTime,
                    LiveDate = ind.LinkedAccount.LiveDate ?? (autoSetLive ? DateTime.UtcNow : null),
                    LiveDateRequiresApproval = ind.LinkedAccount.LiveDateRequiresApproval,
                }).Entity;

                // A null or empty license list adds no license rows.
                if (ind.LinkedAccount?.Licenses?.Count > 0)
                {
                    foreach (var license in ind.LinkedAccount.Licenses)
                    {
                        _ = Db.Set<CORAccountToLicense>().Add(new CORAccountToLicense()
                        {
                            Account = corAcc,
                            LicenseId = license.LicenseId
                        }).Entity;
                    }
                }

                // Check if the new account has the advanced ACH feature
                // If so, set the default ACH favorite for the new account
                if (ind.LinkedAccount.Licenses.Any(l => l.FeatureIds.Contains(29)) && ind.DefaultAchFavorite != null && ind.DefaultAchFavorite.Id > 0)
                {
                    // This block runs only when some license includes feature 29 and a favorite
                    // with a positive id is given. An existing setting for the account is updated
                    // with the stored favorite's InternalRef. Otherwise a new setting is added
                    // with the model's InternalId, linked to the matching default-setting row, or
                    // to null if there is none.
                    var ach = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "general*default-ach-favorite" && s.AccountId == corAcc.Id);

                    if (ach != null)
                    {
                        // If no favorite with that id exists, the existing setting is left
                        // unchanged.
                        var favorite = Db.Set<REFFavorite>().FirstOrDefault(f => f.Id == ind.DefaultAchFavorite.Id);
                        if (favorite != null)
                        {
                            ach.Value = favorite.InternalRef;
                            _ = Db.Set<AccountSetting>().Update(ach);
                        }
                    }
                    else
                    {
                        var internalRef = "general*default-ach-favorite";
                        var adefault = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);

                        _ = Db.Set<AccountSetting>().Add(new AccountSetting()
                        {
                            Account = corAcc,
                            InternalRef = internalRef,
                            Value = ind.DefaultAchFavorite.InternalId,
                            Default = adefault
                        }).Entity;
                    }
                }

                // If given, set the default Nested Layout Mode for the new account
                if (ind.NestedLayoutMode != null && ind.NestedLayoutMode.Id > 0)
                {
                    // This follows the same update-or-add pattern as the ACH setting, using the
                    // model's InternalId for the "nested*layout-mode" key.
                    var lm = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "nested*layout-mode" && s.AccountId == corAcc.Id);
                    if (lm != null)
                    {
                        lm.Value = ind.NestedLayoutMode.InternalId;
                        _ = Db.Set<AccountSetting>().Update(lm);
                    }
                    else
                    {
                        var internalRef = "nested*layout-mode";
                        var adefault = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);

                        _ = Db.Set<AccountSetting>().Add(new AccountSetting()
                        {
                            Account = corAcc,
                            InternalRef = internalRef,
                            Value = ind.NestedLayoutMode.InternalId,
                            Default = adefault
                        }).Entity;
                    }
                }

                // If given, set the default Rgraph Layout Mode for the new account
                if (ind.RgraphLayoutMode != null && ind.RgraphLayoutMode.Id > 0)
                {
                    // This is the same update-or-add pattern for the "rgraph*layout-mode" key.
                    var lm = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "rgraph*layout-mode" && s.AccountId == corAcc.Id);
                    if (lm != null)
                    {
                        lm.Value = ind.RgraphLayoutMode.InternalId;
                        _ = Db.Set<AccountSetting>().Update(lm);
                    }
                    else
                    {

                        var internalRef = "rgraph*layout-mode";
                        var adefault = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);

                        _ = Db.Set<AccountSetting>().Add(new AccountSetting()
                        {
                            Account = corAcc,
                            InternalRef = internalRef,
                            Value = ind.RgraphLayoutMode.InternalId,
                            Default = adefault
                        }).Entity;
                    }
                }

                // If Identity is provided, create an Identity record as well
                if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.Identity) && !ind.LinkedAccount.Identity.Trim().Contains(' ') && ind.HasLinkedIdentity)
                {
                    // If ADFS/ADSSO is active, add the new Identity in the system
                    var authenticator = Db.Set<AccountAuthenticator>().FirstOrDefault(x => (int)x.Authentication == 1);
                    // An identity row is added only when an authenticator with Authentication 1
                    // exists and both SingleSignOn and UseAdfs are true. A missing Authentication
                    // section counts as false. The identity must also be non-blank, have no space
                    // after trimming, and HasLinkedIdentity must be set.
                    if (authenticator != null)
                    {
                        if (AttainSettings.Authentication?.SingleSignOn ?? false)
                        {
                            if (AttainSettings.Authentication?.UseAdfs ?? false)
                            {
                                // The model's identity is trimmed in place, so the stored value
                                // and the returned model match.
                                ind.LinkedAccount.Identity = ind.LinkedAccount.Identity.Trim();
                                // A match on the same identity under this authenticator throws.
                                // Because the first save has not run yet, nothing is written when
                                // this throws.
                                if (Db.Set<AccountIdentity>().FirstOrDefault(x => x.Identity.Equals(ind.LinkedAccount.Identity) && x.AuthenticatorId == authenticator.Id) == null)
                                {
                                    _ = Db.Set<AccountIdentity>().Add(new AccountIdentity()
                                    {
                                        Account = corAcc,
                                        AuthenticatorId = authenticator.Id,
                                        Identity = ind.LinkedAccount.Identity,
                                        Active = ind.LinkedAccount.IdentityActive && ind.HasLinkedIdentity,
                                        Exclusive = ind.LinkedAccount.IdentityExclusive && ind.HasLinkedIdentity
                                    }).Entity;
                                }
                                else throw new AttainException($"'{ind.LinkedAccount.Identity}' is already in use by another account.");
                            }
                        }
                    }
                }
                // The InternalId is stored untrimmed, and whether or not it parsed as a Guid. It
                // is skipped only when it is blank or contains a space after trimming.
                if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.InternalId) && !ind.LinkedAccount.InternalId.Trim().Contains(' '))
                {
                    _ = Db.Set<EXTUserToAccount>().Add(new EXTUserToAccount()
                    {
                        Account = corAcc,
                        InternalId = ind.LinkedAccount.InternalId
                    }).Entity;
                }
            }
            // Create the links the individual had
            if (ind.IndLinks != null)
            {
                // A LinkSide of "parent", in any case, makes the referenced person the parent and
                // the new individual the child. Any other value reverses the roles. Every link
                // gets role 5 and link type 13. A missing referenced person is looked up as null.
                foreach (var indLink in ind.IndLinks)
                {
                    var isParent = indLink.LinkSide.ToLower() == "parent";
                    var indToIndLinkActual = Db.Set<CORIndToInd>().Add(new CORIndToInd()
                    {
                        Parent = isParent ? Db.Set<CORInd>().FirstOrDefault(x => x.Id == indLink.Id) : corInd,
                        Child = isParent ? corInd : Db.Set<CORInd>().FirstOrDefault(x => x.Id == indLink.Id),
                        RoleId = 5,
                        LinkTypeId = 13
                    }).Entity;

                    // The tracked entity is kept, not its ids, because ParentId and ChildId are
                    // only set by the save below.
                    corIndToInd.Add(indToIndLinkActual);
                }
            }

            // This save inserts every queued row at once, and the generated keys are copied onto
            // the tracked entities, so corInd.Id and corAcc.Id are valid from here on.
            await Db!.SaveChangesAsync();

            if (ind.HasLinkedAccount && ind.LinkedAccount != null)
            {
                // The new account's id and UniqueId are written back to the caller's model. If no
                // account was created, they become 0 and Guid.Empty.
                ind.LinkedAccount.AccId = corAcc?.Id ?? 0;
                ind.LinkedAccount.RemoteAccountUID = corAcc?.UniqueId ?? Guid.Empty;
            }

            // The degree-0 self row is saved before any inheritance update runs. For an individual
            // with id 42, its path is "-42-".
            if (recalcSecurity)
            {
                // Make sure to add Degree 0 row
                _ = Db.Set<CORIndToIndInheritance>().Add(new CORIndToIndInheritance()
                {
                    Ind1Id = corInd!.Id,
                    Ind2Id = corInd!.Id,
                    Direction = Attain.Contract.Enums.Direction.All,
                    Degree = 0,
                    Path = $"-{corInd!.Id}-"
                });

                await Db!.SaveChangesAsync();

                // A single Guid is shared by every inheritance update made during this call.
                var guid = Guid.NewGuid().ToString("D");

                // The parent list holds ids of remote parents, and the child list holds ids of
                // remote children. Each pair is passed as (parent, child). For example, a link
                // whose parent is 7 on new individual 42 leads to a call with (7, 42, guid).
                var parentLinks = corIndToInd.Where(RemoteIndParent).Select(x => x.ParentId).ToArray();
                var childLinks = corIndToInd.Where(RemoteIndChild).Select(x => x.ChildId).ToArray();

                foreach (var pl in parentLinks)
                {
                    await Utility.Security.LinkIndToIndInheritanceUpdateAsync(pl, corInd!.Id, guid);
                }

                foreach (var cl in childLinks)
                {
                    await Utility.Security.LinkIndToIndInheritanceUpdateAsync(corInd!.Id, cl, guid);
                }
            }
        }
        catch (Exception)
        {
            // Clear detaches every tracked entity on the context, including any tracked before
            // this call, so a later save cannot write them. Rows already written by an earlier
            // SaveChangesAsync in this method stay in the database. A bare throw keeps the
            // original stack trace.
            Db.ChangeTracker.Clear();
            throw;
        }

        // The passed model itself is updated with the saved title, id and version, and that same
        // instance is returned.
        ind.Title = corInd.GetIndTitle();
        ind.Id = corInd.Id;
        ind.Version = corInd.Version;

        return ind;

        // These local functions capture corInd and are only called after the first save, when the
        // ids they compare are real. Every link created here has LinkTypeId 13, so in practice the
        // link side alone decides each test.
        bool RemoteIndParent(CORIndToInd x)
        {
            return x.LinkTypeId == 13 && x.ParentId != corInd.Id;
        }

        bool RemoteIndChild(CORIndToInd x)
        {
            return x.LinkTypeId == 13 && x.ChildId != corInd.Id;
        }
    }

    #endregion
}
