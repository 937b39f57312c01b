/*
 * Applies an edited individual model to its stored CORInd row and, when the model asks for a
 * login, to the linked CORAccount with its identity, licence links and per-account settings.
 * UpdateAsync first loads the entity and takes a model snapshot for change detection. It then
 * changes tracked entities in a fixed order: names and status, department link, account, identity,
 * licences, settings and peer-view settings. Everything is written by a single SaveChangesAsync
 * call. Flags gathered on the way decide the follow-up work after the save: cache updates,
 * peer-view recalculation, approval recalculation and notification refreshes.
 */
using Attain.Contract.Models;
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Core.Utility;
using Attain.Contract.Misc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Linq.Expressions;
using Attain.Storage.Entities;
using Attain.Core.Cache;
using OtpNet;

namespace Attain.Core.Utility;

public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
{
    /// <summary>
    /// Throws AttainException when no individual has ind.Id, or when a requested identity already
    /// belongs to another account. Returns the individual reloaded after saving, together with the
    /// changes detected before any entity was modified.
    /// </summary>
    public async Task<UpdateModel<IndModel>> UpdateAsync(IndModel ind)
    {
        var _ = Utility.Security.GetSecuritySettings(ind.Id, "ind").CanEditAchievement;

        // The feature gate and ind.Validate both run before any entity is loaded. Validation uses
        // the configured minimum password length, complexity and reuse settings.
        AccountContext.Service.ValidateFeature(40);

        ind.Validate(Utility.AuthSettings.GetMinAccountPassword(), Utility.AuthSettings.EnforcePasswordComplexity(), Utility.AuthSettings.ValidatePasswordReuse);

        var mergeLinks = false;
        var peerAccessChange = false;
        var licChanges = false;

        // IndToDepartment links are included so the department branch below can test them in
        // memory. Status and ItemType are loaded with their Subject.
        var corInd = Db.Set<CORInd>().Include(x => x.Accounts).Include(x => x.Status).ThenInclude(s => s.Subject).Include(x => x.ItemType).ThenInclude(t => t.Subject).Include(x => x.IndToDepartment).SingleOrDefault(a => a.Id == ind.Id)
            ?? throw new AttainException($"Individual {ind.Id} not found.");

        // May be null when the individual has no account yet; the account branch below handles
        // that case.
        var corAcc = Db.Set<CORAccount>().SingleByIndId(ind.Id, true);

        // The snapshot is taken before any field is copied onto corInd, so DetectChanges compares
        // stored state with the request. Moving this after the assignments would report no
        // changes.
        var existing = corInd.ToModel(Db);

        var changes = existing.DetectChanges(ind);

        corInd.FirstName = ind.FirstName;
        // Optional name parts go through NullIfEmpty, so empty inputs are stored as null. First
        // and last names are copied as given.
        corInd.MiddleName = ind.MiddleName.NullIfEmpty();
        corInd.LastName = ind.LastName;
        corInd.PreferredName = ind.PreferredName.NullIfEmpty();
        corInd.Prefix = ind.Prefix.NullIfEmpty();
        corInd.Suffix = ind.Suffix.NullIfEmpty();

        // Kept before Status is replaced, so the cache eviction after saving can tell whether the
        // status moved.
        var oldStatusId = corInd.StatusId;

        if (ind.Status != null)
        {
            // A status id that matches no REFStatus row sets Status to null. A null ind.Status
            // leaves the stored status untouched.
            corInd.Status = Db.Set<REFStatus>().SingleOrDefault(s => s.Id == ind.Status.Id);
        }

        // Computed from the entity after names and status are applied, so it reflects the new
        // values.
        ind.Title = corInd.GetIndTitle();

        // A missing department counts as id 0 on both sides. With stored 5 and requested 5, the
        // existing values are copied back into the request. Requested 0 removes every link.
        // Requested 7 with no link to 7 replaces all links with a single link to 7. A requested id
        // that is already among the links but is not the current department matches no branch and
        // changes nothing.
        var currentDepartmentId = existing.Department?.Id ?? 0;
        var requestedDepartmentId = ind.Department?.Id ?? 0;
        if (requestedDepartmentId == currentDepartmentId)
        {
            ind.Department = existing.Department;
            ind.Departments = existing.Departments;
            ind.DepartmentIds = existing.DepartmentIds;
        }
        else if (requestedDepartmentId == 0)
        {
            // Removes every link for this individual, not only the primary one.
            Db.Set<CORIndToDepartment>().RemoveMany(l => l.IndId == corInd.Id);
            ind.Departments = null;
            ind.DepartmentIds = [];
        }
        else if (corInd.IndToDepartment.All(l => l.DepartmentId != requestedDepartmentId))
        {
            //requested dept id is not in the links.
            Db.Set<CORIndToDepartment>().RemoveMany(l => l.IndId == corInd.Id);
            // RoleId is 2 when a SECRole with id 2 exists, otherwise 0.
            Db.Set<CORIndToDepartment>().Add(new CORIndToDepartment()
            {
                Ind = corInd,
                DepartmentId = requestedDepartmentId,
                RoleId = Db.Set<SECRole>().FirstOrDefault(r => r.Id == 2)?.Id ?? 0
            });
            // requestedDepartmentId is non-zero here, so ind.Department is not null.
            ind.Departments = ind.Department.Title;
            ind.DepartmentIds = [requestedDepartmentId];
        }

        // Computed before corAcc is changed or replaced, so it compares the stored account, or
        // null, with the request. With no account on either side, both comparisons see null and
        // the flag stays false.
        var approvalOnDatesChanged = corAcc?.LiveDate != ind.LinkedAccount?.LiveDate || corAcc?.LiveDateRequiresApproval != ind.LinkedAccount?.LiveDateRequiresApproval;

        if (ind.HasLinkedAccount)
        {
            // No account is linked to the individual yet. An inactive account with the requested
            // login is reused. If there is no such account, or the account found is active, a new
            // account is created.
            if (corAcc == null)
            {
                var hasPass = !string.IsNullOrWhiteSpace(ind.LinkedAccount!.AccPassword);
                var accName = ind.LinkedAccount!.AccName;
                corAcc = Db.Set<CORAccount>().SingleByAccName(accName, true);
                if (corAcc != null && !corAcc.Active)
                {
                    // A blank password stores an empty hash and no expiry. Otherwise the password
                    // is hashed and a new expiry date is taken from the auth settings.
                    corAcc.Password = hasPass ? PasswordHash.CreateHash(ind.LinkedAccount!.AccPassword!) : "";
                    corAcc.PasswordExpire = hasPass ? Utility.AuthSettings.GetNextPasswordExpireDate() : null;
                    corAcc.PasswordTemporary = ind.LinkedAccount.PasswordTemporary;
                    corAcc.Ind = corInd;
                    corAcc.Active = ind.LinkedAccount.Active;
                    corAcc.IgnoreEtl = ind.LinkedAccount.IgnoreEtl;
                    corAcc.ManualLockTime = ind.LinkedAccount.ManualLockTime;
                    corAcc.LiveDate = ind.LinkedAccount.LiveDate;
                    corAcc.LiveDateRequiresApproval = ind.LinkedAccount.LiveDateRequiresApproval;

                    Db.Set<CORAccount>().Update(corAcc);
                }
                else
                {
                    // New accounts get the regular role, a fresh 20-byte random key encoded as
                    // Base32 for MfaSecret, a new UniqueId and a trimmed login. Entity returns the
                    // tracked instance, which the identity, licence and setting rows below attach
                    // to.
                    corAcc = Db.Set<CORAccount>().Add(new CORAccount()
                    {
                        Login = ind.LinkedAccount.AccName!.Trim(),
                        IgnoreEtl = ind.LinkedAccount.IgnoreEtl,
                        Password = hasPass ? PasswordHash.CreateHash(ind.LinkedAccount.AccPassword!) : "",
                        PasswordExpire = hasPass ? Utility.AuthSettings.GetNextPasswordExpireDate() : null,
                        PasswordTemporary = ind.LinkedAccount.PasswordTemporary,
                        Ind = corInd,
                        RoleId = RegularAccountRoleId,
                        Active = ind.LinkedAccount.Active,
                        MfaSecret = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20)),
                        ManualLockTime = ind.LinkedAccount.ManualLockTime,
                        LiveDate = ind.LinkedAccount.LiveDate,
                        LiveDateRequiresApproval = ind.LinkedAccount.LiveDateRequiresApproval,
                        UniqueId = Guid.NewGuid()
                    }).Entity;
                }
            }
            else
            {
                // Login is replaced, with null when AccName is null. The password changes only
                // when a non-blank one is supplied, so an empty field keeps the current hash and
                // expiry.
                corAcc.Login = ind.LinkedAccount!.AccName?.Trim();
                corAcc.IgnoreEtl = ind.LinkedAccount.IgnoreEtl;
                corAcc.PasswordTemporary = ind.LinkedAccount.PasswordTemporary;
                corAcc.Active = ind.LinkedAccount.Active;
                corAcc.ManualLockTime = ind.LinkedAccount.ManualLockTime;
                corAcc.LiveDate = ind.LinkedAccount.LiveDate;
                corAcc.LiveDateRequiresApproval = ind.LinkedAccount.LiveDateRequiresApproval;

                if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.AccPassword))
                {
                    corAcc.Password = PasswordHash.CreateHash(ind.LinkedAccount.AccPassword!);
                    corAcc.PasswordExpire = Utility.AuthSettings.GetNextPasswordExpireDate();
                }

                Db.Set<CORAccount>().Update(corAcc);
            }
            // Identity is processed only when it is non-blank and, after trimming, has no inner
            // spaces. Otherwise the stored identity is left unchanged.
            if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.Identity)
                && !ind.LinkedAccount.Identity.Trim().Contains(" ")
                )
            {
                ind.LinkedAccount.Identity = ind.LinkedAccount.Identity.Trim();

                var accIdentity = Db.Set<AccountIdentity>().FirstOrDefault(x => x.AccountId == corAcc.Id);
                if (accIdentity is null)
                {
                    // A new identity row is created only when an ADFS authenticator row exists and
                    // the settings enable both single sign-on and ADFS. In every other case
                    // nothing is added and no error is raised.
                    var authenticator = Db.Set<AccountAuthenticator>().FirstOrDefault(x => x.Authentication == AuthType.ADFS);
                    if (authenticator is not null)
                    {
                        if (AttainSettings.Authentication?.SingleSignOn ?? false)
                        {
                            if (AttainSettings.Authentication?.UseAdfs ?? false)
                            {
                                // Matches the identity across all accounts and authenticators. A
                                // match throws before SaveChangesAsync, so nothing from this call
                                // is written.
                                var isIdentityInUse = Db.Set<AccountIdentity>().FirstOrDefault(x => x.Identity.Equals(ind.LinkedAccount.Identity)) is not null;
                                if (isIdentityInUse)
                                {
                                    throw new AttainException($"'{ind.LinkedAccount.Identity}' is already in use by another account.");
                                }
                                // Active and Exclusive are true only when the account flag and
                                // HasLinkedIdentity are both set.
                                accIdentity = Db.Set<AccountIdentity>().Add(new AccountIdentity()
                                {
                                    Account = corAcc,
                                    AuthenticatorId = authenticator.Id,
                                    Identity = ind.LinkedAccount.Identity,
                                    Active = ind.LinkedAccount.IdentityActive && ind.HasLinkedIdentity,
                                    Exclusive = ind.LinkedAccount.IdentityExclusive && ind.HasLinkedIdentity,
                                }).Entity;
                            }
                        }
                    }
                }
                else
                {
                    // For an existing identity, the check ignores this account's own row and
                    // compares only rows with the same authenticator.
                    var isIdentityInUse = Db.Set<AccountIdentity>().FirstOrDefault(x => x.Identity.Equals(ind.LinkedAccount.Identity) && x.AccountId != corAcc.Id && accIdentity.AuthenticatorId == x.AuthenticatorId) is not null;
                    if (isIdentityInUse)
                    {
                        throw new AttainException($"'{ind.LinkedAccount.Identity}' is already in use by another account.");
                    }
                    accIdentity.Identity = ind.LinkedAccount.Identity;
                    accIdentity.Active = ind.LinkedAccount.IdentityActive && ind.HasLinkedIdentity;
                    accIdentity.Exclusive = ind.LinkedAccount.IdentityExclusive && ind.HasLinkedIdentity;
                    Db.Set<AccountIdentity>().Update(accIdentity);
                }
            }

            // Licence links are reconciled as a set difference. Links whose LicenseId is absent
            // from the request are removed, requested ids with no link are added, and ids present
            // in both are left untouched.
            var newLicIds = ind.LinkedAccount.Licenses.Select(l => l.LicenseId).ToList();
            var licLinks = Db.Set<CORAccountToLicense>()
              .Include(x => x.License)
              .ThenInclude(l => l.LicenseToFeature)
              .Where(l => l.AccountId == corAcc.Id)
              .ToList();
            var existingLicIds = licLinks.Select(l => l.LicenseId).ToList();
            // The per-account feature and layout caches are evicted, and the peer-access feature
            // is compared, only when ScrambledEquals reports that the old and new id lists differ.
            if (!newLicIds.ScrambledEquals(existingLicIds))
            {
                Cache.Evict(corAcc.Id, "features-for-account");
                Cache.Evict(corAcc.Id, "layouts-for-account");

                // Old feature ids come from the loaded licence-to-feature links; new ones come
                // from FeatureIds on the request's licence models. The condition is an
                // exclusive-or, so feature 41 being gained or lost sets the flag, while keeping it
                // or lacking it on both sides does not.
                var oldHasPeerAccessFeature = licLinks.SelectMany(x => x.License.LicenseToFeature).Select(x => x.FeatureId).Contains(41);
                var newHasPeerAccessFeature = ind.LinkedAccount.Licenses.SelectMany(x => x.FeatureIds).Contains(41);

                if (oldHasPeerAccessFeature && !newHasPeerAccessFeature || !oldHasPeerAccessFeature && newHasPeerAccessFeature)
                {
                    peerAccessChange = true;
                }
            }
            foreach (var item in licLinks.Where(l => !ind.LinkedAccount.Licenses.Select(l => l.LicenseId).Contains(l.LicenseId)).ToList())
            {
                //remove links not in the list.  AccountId is within the key.
                Db.Set<CORAccountToLicense>().Remove(item);
            }
            foreach (var item in ind.LinkedAccount.Licenses.Where(l => !licLinks.Select(ll => ll.LicenseId).Contains(l.LicenseId)))
            {
                //add links which are not already in the list.
                Db.Set<CORAccountToLicense>().Add(new CORAccountToLicense { Account = corAcc, LicenseId = item.LicenseId });
                mergeLinks = true;
            }
            // If any requested licence carries feature 29 and a favourite with a positive id is
            // given, the default favourite setting is written. Without feature 29 the setting is
            // deleted. With feature 29 but no favourite, the setting is left unchanged.
            if (ind.LinkedAccount.Licenses.Any(l => l.FeatureIds.Contains(29)) && ind.DefaultAchFavorite != null && ind.DefaultAchFavorite.Id > 0)
            {
                var current = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "general*default-ach-favorite" && s.AccountId == corAcc.Id);
                if (current != null)
                {
                    // An update stores the InternalRef of the REFFavorite found by id and does
                    // nothing if the id is unknown. A new row stores
                    // ind.DefaultAchFavorite.InternalId directly.
                    var fav = Db.Set<REFFavorite>().FirstOrDefault(f => f.Id == ind.DefaultAchFavorite.Id);
                    if (fav != null)
                    {
                        current.Value = fav.InternalRef;
                        Db.Set<AccountSetting>().Update(current);
                    }
                }
                else
                {
                    const string internalRef = "general*default-ach-favorite";
                    // Each new setting is tied to the AccountDefaultSetting with the same
                    // InternalRef; Default is null when no such row exists.
                    var def = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);
                    Db.Set<AccountSetting>().Add(new AccountSetting()
                    {
                        Account = corAcc,
                        InternalRef = internalRef,
                        Value = ind.DefaultAchFavorite.InternalId,
                        Default = def
                    });
                }
            }
            else if (!ind.LinkedAccount.Licenses.Any(l => l.FeatureIds.Contains(29)))
            {
                var current = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "general*default-ach-favorite" && s.AccountId == corAcc.Id);
                if (current != null)
                {
                    Db.Set<AccountSetting>().Remove(current);
                }
            }
            // Same upsert pattern for the nested layout mode. A null or non-positive mode leaves
            // any stored value in place instead of deleting it.
            if (ind.NestedLayoutMode != null && ind.NestedLayoutMode.Id > 0)
            {
                var current = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "nested*layout-mode" && s.AccountId == corAcc.Id);
                if (current != null)
                {
                    current.Value = ind.NestedLayoutMode.InternalId;
                    Db.Set<AccountSetting>().Update(current);
                }
                else
                {
                    const string internalRef = "nested*layout-mode";
                    var def = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);
                    Db.Set<AccountSetting>().Add(new AccountSetting()
                    {
                        Account = corAcc,
                        InternalRef = internalRef,
                        Value = ind.NestedLayoutMode.InternalId,
                        Default = def
                    });
                }
            }
            // Same upsert for the rgraph layout mode, keyed by its own InternalRef.
            if (ind.RgraphLayoutMode != null && ind.RgraphLayoutMode.Id > 0)
            {
                var current = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "rgraph*layout-mode" && s.AccountId == corAcc.Id);
                if (current != null)
                {
                    current.Value = ind.RgraphLayoutMode.InternalId;
                    Db.Set<AccountSetting>().Update(current);
                }
                else
                {
                    const string internalRef = "rgraph*layout-mode";
                    var def = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);
                    Db.Set<AccountSetting>().Add(new AccountSetting()
                    {
                        Account = corAcc,
                        InternalRef = internalRef,
                        Value = ind.RgraphLayoutMode.InternalId,
                        Default = def
                    });
                }
            }

            // Feature 42 is checked through AccountContext.Service, not against the licences of
            // the edited account.
            if (AccountContext.Service.HasFeature(42))
            {
                mergeLinks = true;
                var peerAccess = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access" && s.AccountId == corAcc.Id);
                // Turning peer view off deletes the main setting and both the include and exclude
                // lists.
                if (peerAccess != null && !ind.PeerViewAccess.On)
                {
                    peerAccessChange = true;
                    Db.Set<AccountSetting>().Remove(peerAccess);

                    var includes = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access-includes" && s.AccountId == corAcc.Id);
                    if (includes != null)
                    {
                        Db.Set<AccountSetting>().Remove(includes);
                    }

                    var excludes = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access-excludes" && s.AccountId == corAcc.Id);
                    if (excludes != null)
                    {
                        Db.Set<AccountSetting>().Remove(excludes);
                    }
                }
                // When on, the main setting is created with value "1" if it is missing, and then
                // the include and exclude lists are reconciled.
                if (ind.PeerViewAccess.On)
                {
                    if (peerAccess == null)
                    {
                        peerAccessChange = true;
                        const string internalRef = "security*peer-view-access";
                        var def = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);
                        Db.Set<AccountSetting>().Add(new AccountSetting()
                        {
                            Account = corAcc,
                            InternalRef = internalRef,
                            Value = "1",
                            Default = def
                        });
                    }

                    var includes = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access-includes" && s.AccountId == corAcc.Id);
                    var excludes = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access-excludes" && s.AccountId == corAcc.Id);
                    // Spaces are stripped before comparing, so a stored "1,2" and a requested "1,
                    // 2" are equal and raise no change. A blank list deletes the stored row, a
                    // different value updates it, and a non-blank value with no row creates one.
                    // Each of these changes sets peerAccessChange.
                    var inc = ind.PeerViewAccess.Includes?.Replace(" ", "");
                    var exc = ind.PeerViewAccess.Excludes?.Replace(" ", "");
                    if (includes != null)
                    {
                        if (string.IsNullOrWhiteSpace(inc))
                        {
                            peerAccessChange = true;
                            Db.Set<AccountSetting>().Remove(includes);
                        }
                        else
                        {
                            if (includes.Value != inc)
                            {
                                peerAccessChange = true;
                                includes.Value = inc;
                                Db.Set<AccountSetting>().Update(includes);
                            }
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(inc))
                    {
                        peerAccessChange = true;
                        const string internalRef = "security*peer-view-access-includes";
                        var def = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);
                        Db.Set<AccountSetting>().Add(new AccountSetting()
                        {
                            Account = corAcc,
                            InternalRef = internalRef,
                            Value = inc,
                            Default = def
                        });
                    }

                    if (excludes != null)
                    {
                        if (string.IsNullOrWhiteSpace(exc))
                        {
                            peerAccessChange = true;
                            Db.Set<AccountSetting>().Remove(excludes);
                        }
                        else
                        {
                            if (excludes.Value != exc)
                            {
                                peerAccessChange = true;
                                excludes.Value = exc;
                                Db.Set<AccountSetting>().Update(excludes);
                            }
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(exc))
                    {
                        peerAccessChange = true;
                        const string internalRef = "security*peer-view-access-excludes";
                        var def = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);
                        Db.Set<AccountSetting>().Add(new AccountSetting()
                        {
                            Account = corAcc,
                            InternalRef = internalRef,
                            Value = exc,
                            Default = def
                        });
                    }
                }
            }
        }
        if (!ind.HasLinkedAccount && corAcc != null)
        {
            //Disable login for this account since the ind has been Demoted.
            corAcc.Active = false;
            //Sever the connection between the individual and the account as well to avoid unique index constraint violations AND to ensure that we are also cleaning up the ind and acc entities to some degree.
            corAcc.IndId = null;
            Db.Set<CORAccount>().Update(corAcc);
        }
        // Until here every change is only tracked; this single SaveChangesAsync writes the
        // individual, account, identity, links and settings together.
        Db.Set<CORInd>().Update(corInd);
        await Db.SaveChangesAsync();

        // After saving, an inactive account gets its expire-{id} cache entry requested with a
        // factory that yields the current local time, using EvictInterval. For an active account
        // that entry is evicted.
        if (corAcc != null)
        {
            if (!corAcc.Active)
            {
                Cache.Get<string>($"expire-{corAcc.Id}", () => DateTime.Now.ToString(), AttainCache.EvictInterval);
            }
            else
            {
                Cache.Evict($"expire-{corAcc.Id}");
            }
        }

        // A status change evicts the feature and layout caches by key name alone, unlike the
        // per-account eviction used for licence changes.
        if (ind.Status is not null && oldStatusId != ind.Status.Id)
        {
            Cache.Evict("features-for-account");
            Cache.Evict("layouts-for-account");
        }

        if (ind.HasLinkedAccount && ind.LinkedAccount is not null)
        {
            // Read after SaveChangesAsync, so a newly added account reports its stored Id and
            // UniqueId.
            ind.LinkedAccount.AccId = corAcc?.Id ?? 0;
            ind.LinkedAccount.RemoteAccountUID = corAcc?.UniqueId ?? Guid.Empty;
        }

        // The result is reloaded from the database, so the caller sees stored values. Id and
        // Version are then taken from the saved entity.
        ind = await GetAsync(corInd.Id);
        ind.Id = corInd.Id;
        ind.Version = corInd.Version;

        // Runs after the save, so the recalculation reads the new licences and peer-view settings.
        if (peerAccessChange)
        {
            await Utility.Security.RecalcPeerViewAccessIfNeededAsync(corInd.Id, true);
        }

        // Triggered only when the live date or its approval flag differed between the stored
        // account and the request.
        if (approvalOnDatesChanged)
        {
            if ((ind.LinkedAccount?.LiveDate ?? DateTime.MinValue) < DateTime.UtcNow)
            {
                await Utility.Achievements.RecalculateApprovalForIndIdAsync(ind.Id);
            }
            else
            {
                await Utility.Achievements.RecalculateApprovalForIndIdAsync(ind.Id);
            }

            // Pending-approval notifications are refreshed for each parent linked to this
            // individual with the Manager role flag and an open status. The individual's own
            // approval, end-date and indicator notifications follow.
            foreach (var parentId in Db.Set<CORIndToInd>().Where(x => x.ChildId == ind.Id && x.Role.Mask.HasFlag(Role.Manager) && x.Parent.Status.Open).Select(x => x.ParentId).ToList())
            {
                Utility.Notifications.UpdatePendingApprovalNotificationByIndividual(parentId);
            }

            Utility.Notifications.UpdatePendingApprovalNotificationByIndividual(ind.Id);
            Utility.Notifications.UpdateAchEndDatesOverdueNotificationByIndividual(ind.Id);
            Utility.Notifications.UpdateAchIndicatorsOverdueNotificationByIndividual(ind.Id);
        }

        // Changes holds the differences taken from the pre-update snapshot, not from the reloaded
        // model.
        return new UpdateModel<IndModel>()
        {
            Item = ind,
            Changes = changes
        };
    }
}
