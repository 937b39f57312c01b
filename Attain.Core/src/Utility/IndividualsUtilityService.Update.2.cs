/*
 * Saves an edited individual and its linked login account, then reloads the individual and runs
 * follow-up recalculations. UpdateIndAsync copies names, status and department from the incoming
 * model onto the tracked entity. When HasLinkedAccount is set, it updates the account or creates
 * one, or reuses an inactive account with the same login, and then handles its ADFS identity,
 * licenses and per-account settings. When HasLinkedAccount is clear, an existing account is
 * deactivated and unlinked instead. Flags raised during the edit decide which cache evictions,
 * peer-view recalculations and approval recalculations run after the single SaveChangesAsync call.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Cache;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract.Exceptions;
using Attain.Contract.Misc;

namespace Attain.Core.Utility;

/// <summary>
/// Provides services for managing individual utilities
/// </summary>
public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
{
    /// <summary>
    /// Returns the reloaded model together with the changes detected between the stored model and
    /// the incoming model before any edit was applied.
    /// </summary>
    public async Task<UpdateModel<IndModel>> UpdateIndAsync(int id, IndModel ind)
    {
        _ = Utility.Security.GetSecuritySettings(ind.Id, "ind").CanEditAchievement;
        // These checks and the model validation run before anything is loaded or changed.
        AccountContext.Service.ValidateFeature(Feature.ManageIndividuals);

        ind.Validate(Utility.AuthSettings.GetMinAccountPassword(), Utility.AuthSettings.EnforcePasswordComplexity(), Utility.AuthSettings.ValidatePasswordReuse);
        var mergeLinks = false;
        var recalcPeerViewAccess = false;
        var recalcExpiredTemporaryPasswordCacheEntry = false;
        // Loads the individual with its accounts, status, type and department links. A missing id
        // throws AttainException.
        var corInd = Db.Set<CORInd>()
                       .Include(x => x.Accounts)
                       .Include(x => x.Status).ThenInclude(s => s.Subject)
                       .Include(x => x.ItemType).ThenInclude(t => t.Subject)
                       .Include(x => x.IndToDepartment)
                       .SingleOrDefault(a => a.Id == ind.Id) ?? throw new AttainException($"Individual {ind.Id} not found.");
        var corAcc = Db.Set<CORAccount>().SingleByIndId(ind.Id, true);
        // Changes are detected from the stored state before any property is overwritten, so this
        // must stay above the assignments that follow.
        var originalMdl = corInd.ToModel(Db);
        var changes = originalMdl.DetectChanges(ind);
        corInd.FirstName = ind.FirstName;
        corInd.MiddleName = ind.MiddleName.NullIfEmpty();
        corInd.LastName = ind.LastName;
        corInd.PreferredName = ind.PreferredName.NullIfEmpty();
        corInd.Prefix = ind.Prefix.NullIfEmpty();
        corInd.Suffix = ind.Suffix.NullIfEmpty();
        // The old status is kept so that, after saving, a status change can trigger the cache
        // evictions.
        var oldStatusId = corInd.StatusId;
        // A status id that matches no row sets Status to null.
        if (ind.Status != null) corInd.Status = Db.Set<REFStatus>().SingleOrDefault(s => s.Id == ind.Status.Id);
        // The model's Title is refreshed from the entity after the names have been copied.
        ind.Title = corInd.GetIndTitle();
        // Department Id 0 means no department, so every department link for this individual is
        // removed.
        if (ind.Department.Id == 0 && corInd.IndToDepartment.Any()) Db.Set<CORIndToDepartment>().RemoveMany(l => l.IndId == corInd.Id);
        // A positive id that differs from the first existing link replaces all links with a single
        // link to the new department. RoleId falls back to 0 when no role with Id 2 exists.
        if (ind.Department.Id > 0 && corInd.IndToDepartment.FirstOrDefault()?.DepartmentId != ind.Department.Id)
        {
            Db.Set<CORIndToDepartment>().RemoveMany(l => l.IndId == corInd.Id);
            Db.Set<CORIndToDepartment>().Add(new CORIndToDepartment
            {
                Ind = corInd,
                DepartmentId = ind.Department.Id,
                RoleId = Db.Set<SECRole>().FirstOrDefault(r => r.Id == 2)?.Id ?? 0
            });
            ind.Departments = ind.Department.Title;
            ind.DepartmentIds = new List<int> { ind.Department.Id };
        }

        // Any change in live date or approval flag marks approval data for recalculation after the
        // save. This includes an account appearing or disappearing, because null differs from a
        // set value.
        if (corAcc?.LiveDate != ind.LinkedAccount?.LiveDate || corAcc?.LiveDateRequiresApproval != ind.LinkedAccount?.LiveDateRequiresApproval)
            recalcExpiredTemporaryPasswordCacheEntry = true;

        if (ind.HasLinkedAccount) // setup auth
        {
            // With no account linked, the login name decides whether a matching inactive account
            // is revived or a new account is added.
            if (corAcc == null)
            {
                var hasPass = !string.IsNullOrWhiteSpace(ind.LinkedAccount.AccPassword);
                var login = ind.LinkedAccount.AccName;
                var inactiveCorAcc = Db.Set<CORAccount>().SingleByAccName(login, true);
                // if there's an account that matches but it's not active, we'll use that account instead
                if (inactiveCorAcc != null && !inactiveCorAcc.Active)
                {
                    corAcc = inactiveCorAcc;
                    // When no password is given, it is stored as "" and no expiry is set.
                    corAcc.Password = hasPass ? PasswordHash.CreateHash(ind.LinkedAccount.AccPassword) : "";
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
                    // A new account gets a fresh MFA secret made from 20 random bytes encoded in
                    // Base32, and a new UniqueId.
                    corAcc = Db.Set<CORAccount>().Add(new CORAccount
                    {
                        Login = ind.LinkedAccount.AccName.Trim(),
                        Password = hasPass ? PasswordHash.CreateHash(ind.LinkedAccount.AccPassword) : "",
                        PasswordExpire = hasPass ? Utility.AuthSettings.GetNextPasswordExpireDate() : null,
                        PasswordTemporary = ind.LinkedAccount.PasswordTemporary,
                        Ind = corInd,
                        RoleId = 3,
                        Active = ind.LinkedAccount.Active,
                        IgnoreEtl = ind.LinkedAccount.IgnoreEtl,
                        MfaSecret = OtpNet.Base32Encoding.ToString(OtpNet.KeyGeneration.GenerateRandomKey(20)),
                        ManualLockTime = ind.LinkedAccount.ManualLockTime,
                        LiveDate = ind.LinkedAccount.LiveDate,
                        LiveDateRequiresApproval = ind.LinkedAccount.LiveDateRequiresApproval,
                        UniqueId = Guid.NewGuid()
                    }).Entity;
                }
            }
            else
            {
                // An existing account keeps its password unless a non-blank one is supplied. A
                // supplied password is hashed and gets a new expiry date.
                corAcc.Login = ind.LinkedAccount.AccName?.Trim();
                corAcc.IgnoreEtl = ind.LinkedAccount.IgnoreEtl;
                corAcc.PasswordTemporary = ind.LinkedAccount.PasswordTemporary;
                corAcc.Active = ind.LinkedAccount.Active;
                corAcc.ManualLockTime = ind.LinkedAccount.ManualLockTime;
                corAcc.LiveDate = ind.LinkedAccount.LiveDate;
                corAcc.LiveDateRequiresApproval = ind.LinkedAccount.LiveDateRequiresApproval;
                if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.AccPassword))
                {
                    corAcc.Password = PasswordHash.CreateHash(ind.LinkedAccount.AccPassword);
                    corAcc.PasswordExpire = Utility.AuthSettings.GetNextPasswordExpireDate();
                }

                Db.Set<CORAccount>().Update(corAcc);
            }

            // check if identity was assigned and handle it if needed
            if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.Identity) && !ind.LinkedAccount.Identity.Trim().Contains(" "))
            {
                // Reached only for a non-blank identity with no inner space; an identity
                // containing a space is skipped without any error. The identity is stored trimmed.
                ind.LinkedAccount.Identity = ind.LinkedAccount.Identity.Trim();
                // When the account has no identity yet, one is added only if an ADFS authenticator
                // exists and SSO with ADFS is on. Otherwise the identity is not stored and nothing
                // is reported.
                var accIdentity = Db.Set<AccountIdentity>().FirstOrDefault(x => x.AccountId == corAcc.Id);
                if (accIdentity == null)
                {
                    var adfsAuth = Db.Set<AccountAuthenticator>().FirstOrDefault(x => x.Authentication == AuthenticationType.ADFS);
                    if (adfsAuth != null && AttainSettings.Authentication?.SingleSignOn == true && AttainSettings.Authentication?.UseAdfs == true)
                    {
                        // The identity text must be unused by every account and every
                        // authenticator. A clash throws before this method reaches its save.
                        if (Db.Set<AccountIdentity>().FirstOrDefault(x => x.Identity.Equals(ind.LinkedAccount.Identity)) == null)
                        {
                            accIdentity = Db.Set<AccountIdentity>().Add(new AccountIdentity
                            {
                                Account = corAcc,
                                AuthenticatorId = adfsAuth.Id,
                                Identity = ind.LinkedAccount.Identity,
                                Active = ind.LinkedAccount.IdentityActive && ind.HasLinkedIdentity,
                                Exclusive = ind.LinkedAccount.IdentityExclusive && ind.HasLinkedIdentity
                            }).Entity;
                        }
                        else
                        {
                            throw new AttainException($"'{ind.LinkedAccount.Identity}' is already in use by another account.");
                        }
                    }
                }
                else
                {
                    // An existing identity is updated only if no other account uses the same text
                    // under the same authenticator. Active and Exclusive also require
                    // HasLinkedIdentity.
                    if (Db.Set<AccountIdentity>().FirstOrDefault(x => x.Identity.Equals(ind.LinkedAccount.Identity) && x.AccountId != corAcc.Id && accIdentity.AuthenticatorId == x.AuthenticatorId) == null)
                    {
                        accIdentity.Identity = ind.LinkedAccount.Identity;
                        accIdentity.Active = ind.LinkedAccount.IdentityActive && ind.HasLinkedIdentity;
                        accIdentity.Exclusive = ind.LinkedAccount.IdentityExclusive && ind.HasLinkedIdentity;
                        Db.Set<AccountIdentity>().Update(accIdentity);
                    }
                    else
                    {
                        throw new AttainException($"'{ind.LinkedAccount.Identity}' is already in use by another account.");
                    }
                }
            }

            // New ids come from the model and old ids from the account's stored license rows. When
            // the two lists differ, this account's cached features and layouts are evicted.
            var newLicIds = ind.LinkedAccount.Licenses.Select(l => l.LicenseId).ToList();
            var oldLicenses = Db.Set<CORAccountToLicense>().Include(x => x.License).ThenInclude(l => l.LicenseToFeature)
                                .Where(l => l.AccountId == corAcc.Id).ToList();
            var existingLicIds = oldLicenses.Select(l => l.LicenseId).ToList();
            if (!newLicIds.ScrambledEquals(existingLicIds))
            {
                Cache.Evict(corAcc.Id, "features-for-account");
                Cache.Evict(corAcc.Id, "layouts-for-account");
            }
            if (!newLicIds.ScrambledEquals(existingLicIds))
            {
                // Peer view access is recalculated only when PeerAchView is gained or lost. Old
                // features come from the stored licenses, new ones from the model's FeatureIds.
                var oldHasPeerPerm = oldLicenses.SelectMany(x => x.License.LicenseToFeature).Select(x => x.FeatureId).Contains((int)Feature.PeerAchView);
                var newHasPeerPerm = ind.LinkedAccount.Licenses.SelectMany(x => x.FeatureIds).Contains((int)Feature.PeerAchView);
                if (oldHasPeerPerm && !newHasPeerPerm || !oldHasPeerPerm && newHasPeerPerm)
                    recalcPeerViewAccess = true;
            }
            // updating license assignments:
            // delete all license assignments created for the account except
            // for the ones that are being set on the account and that already exist
            oldLicenses.Where(l => newLicIds.IndexOf(l.LicenseId) == -1).ToList().ForEach(corAcc.RemoveLicenseAssignment);
            // Licenses already on the account are left alone and only missing ones are added. For
            // example, old {1,2} and new {2,3} removes 1, keeps 2 and adds 3.
            foreach (var newLic in ind.LinkedAccount.Licenses.Where(l => existingLicIds.IndexOf(l.LicenseId) == -1))
            {
                Db.Set<CORAccountToLicense>().Add(new CORAccountToLicense
                {
                    Account = corAcc,
                    LicenseId = newLic.LicenseId
                });
                mergeLinks = true;
            }

            // now that licenses are updated - see if we need to update default and layout settings for this account:

            // if ach favorites license is applied, update default favorite setting (or remove it)
            if (ind.LinkedAccount.Licenses.Any(l => l.FeatureIds.Contains((int)Feature.FavoritesPage)))
            {
                // A positive favourite id updates or creates the default favourite setting. An
                // update stores the favourite row's InternalRef and skips the change when that
                // favourite is missing. A create stores the model's InternalId directly.
                if (ind.DefaultAchFavorite != null && ind.DefaultAchFavorite.Id > 0) // the account has at least one favorite assigned to it
                {
                    var accSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "general*default-ach-favorite" && s.AccountId == corAcc.Id);
                    if (accSetting != null)
                    {
                        var favorite = Db.Set<REFFavorite>().FirstOrDefault(f => f.Id == ind.DefaultAchFavorite.Id);
                        if (favorite != null)
                        {
                            accSetting.Value = favorite.InternalRef;
                            Db.Set<AccountSetting>().Update(accSetting);
                        }
                    }
                    else
                    {
                        var internalRef = "general*default-ach-favorite";
                        Db.Set<AccountSetting>().Add(new AccountSetting
                        {
                            Account = corAcc,
                            InternalRef = internalRef,
                            Value = ind.DefaultAchFavorite.InternalId,
                            Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef)
                        });
                    }
                }
            }
            else if (!ind.LinkedAccount.Licenses.Any(l => l.FeatureIds.Contains((int)Feature.FavoritesPage)))
            {
                // Without the FavoritesPage feature, any stored default favourite for the account
                // is removed.
                var accSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "general*default-ach-favorite" && s.AccountId == corAcc.Id);
                if (accSetting != null)
                {
                    Db.Set<AccountSetting>().Remove(accSetting);
                }
            }


            // update Nested Layout preferred layout mode
            if (ind.NestedLayoutMode != null && ind.NestedLayoutMode.Id > 0)
            {
                // Id 0, as used by the default mode from GetDefaultAsync, leaves the stored layout
                // setting untouched.
                var accSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "nested*layout-mode" && s.AccountId == corAcc.Id);
                if (accSetting != null)
                {
                    accSetting.Value = ind.NestedLayoutMode.InternalId;
                    Db.Set<AccountSetting>().Update(accSetting);
                }
                else
                {
                    var internalRef = "nested*layout-mode";
                    Db.Set<AccountSetting>().Add(new AccountSetting
                    {
                        Account = corAcc,
                        InternalRef = internalRef,
                        Value = ind.NestedLayoutMode.InternalId,
                        Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef)
                    });
                }
            }

            // update Rgraph Layout preferred layout mode
            if (ind.RgraphLayoutMode != null && ind.RgraphLayoutMode.Id > 0)
            {
                // Same rule as the nested mode: a null mode or Id 0 leaves the rgraph setting as
                // it is.
                var accSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "rgraph*layout-mode" && s.AccountId == corAcc.Id);
                if (accSetting != null)
                {
                    accSetting.Value = ind.RgraphLayoutMode.InternalId;
                    Db.Set<AccountSetting>().Update(accSetting);
                }
                else
                {
                    var internalRef = "rgraph*layout-mode";
                    Db.Set<AccountSetting>().Add(new AccountSetting
                    {
                        Account = corAcc,
                        InternalRef = internalRef,
                        Value = ind.RgraphLayoutMode.InternalId,
                        Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef)
                    });
                }
            }

            // update Peer View Access security settings and recalculate ach entries if necessary
            if (AccountContext.Service.HasFeature(Feature.PeerViewAccess))
            {
                // Peer view settings are touched only when AccountContext reports the
                // PeerViewAccess feature.
                mergeLinks = true;
                var peerViewAccessSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access" && s.AccountId == corAcc.Id);
                // Switching off removes the main setting along with its includes and excludes, and
                // triggers a recalculation.
                if (peerViewAccessSetting != null && !ind.PeerViewAccess.On)
                {
                    recalcPeerViewAccess = true;
                    Db.Set<AccountSetting>().Remove(peerViewAccessSetting);
                    var peerViewAccessIncludesSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access-includes" && s.AccountId == corAcc.Id);
                    if (peerViewAccessIncludesSetting != null)
                    {
                        Db.Set<AccountSetting>().Remove(peerViewAccessIncludesSetting);
                    }
                    var peerViewAccessExcludesSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access-excludes" && s.AccountId == corAcc.Id);
                    if (peerViewAccessExcludesSetting != null)
                    {
                        Db.Set<AccountSetting>().Remove(peerViewAccessExcludesSetting);
                    }
                }

                // Switching on adds the main setting with value "1" only if it is missing.
                // Includes and excludes are then compared with all spaces removed, so "a, b" is
                // stored as "a,b".
                if (ind.PeerViewAccess.On)
                {
                    if (peerViewAccessSetting == null)
                    {
                        recalcPeerViewAccess = true;
                        var internalRef = "security*peer-view-access";
                        Db.Set<AccountSetting>().Add(new AccountSetting
                        {
                            Account = corAcc,
                            InternalRef = internalRef,
                            Value = "1",
                            Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef)
                        });
                    }

                    var peerViewAccessIncludesSetting =
                        Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access-includes" && s.AccountId == corAcc.Id);
                    var peerViewAccessExcludesSetting =
                        Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access-excludes" && s.AccountId == corAcc.Id);
                    var peerViewAccessIncludesValue = ind.PeerViewAccess.Includes?.Replace(" ", "");
                    var peerViewAccessExcludesValue = ind.PeerViewAccess.Excludes?.Replace(" ", "");
                    
                    // add/remove and update peer view access includes
                    if (peerViewAccessIncludesSetting != null)
                    {
                        // Blank input removes the stored includes list, and changed input updates
                        // it. Either change triggers a recalculation.
                        if (string.IsNullOrWhiteSpace(peerViewAccessIncludesValue))
                        {
                            recalcPeerViewAccess = true;
                            Db.Set<AccountSetting>().Remove(peerViewAccessIncludesSetting); // setting is supposed to be removed
                        }
                        else if (peerViewAccessIncludesSetting.Value != peerViewAccessIncludesValue)
                        {
                            recalcPeerViewAccess = true;
                            peerViewAccessIncludesSetting.Value = peerViewAccessIncludesValue; // setting is supposed to change
                            Db.Set<AccountSetting>().Update(peerViewAccessIncludesSetting);
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(peerViewAccessIncludesValue))
                    {
                        recalcPeerViewAccess = true;
                        var internalRef = "security*peer-view-access-includes";
                        Db.Set<AccountSetting>().Add(new AccountSetting
                        {
                            Account = corAcc,
                            InternalRef = internalRef,
                            Value = peerViewAccessIncludesValue,
                            Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef)
                        }); // adding includes setting
                    }

                    // add/remove and update peer view access excludes
                    if (peerViewAccessExcludesSetting != null)
                    {
                        // Same rule for excludes: blank input removes the list, changed input
                        // updates it, and either change triggers a recalculation.
                        if (string.IsNullOrWhiteSpace(peerViewAccessExcludesValue))
                        {
                            recalcPeerViewAccess = true;
                            Db.Set<AccountSetting>().Remove(peerViewAccessExcludesSetting); // setting is supposed to be removed
                        }
                        else if (peerViewAccessExcludesSetting.Value != peerViewAccessExcludesValue)
                        {
                            recalcPeerViewAccess = true;
                            peerViewAccessExcludesSetting.Value = peerViewAccessExcludesValue; // setting is supposed to change
                            Db.Set<AccountSetting>().Update(peerViewAccessExcludesSetting);
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(peerViewAccessExcludesValue))
                    {
                        recalcPeerViewAccess = true;
                        var internalRef = "security*peer-view-access-excludes";
                        Db.Set<AccountSetting>().Add(new AccountSetting
                        {
                            Account = corAcc,
                            InternalRef = internalRef,
                            Value = peerViewAccessExcludesValue,
                            Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef)
                        }); // adding excludes setting
                    }
                }
            }
        }
        else if (corAcc != null)
        {
            // if no account information is specified - the assumption is that the user needs to be inactivated (but not deleted)
            corAcc.Active = false;
            // Clearing IndId detaches the account from this individual.
            corAcc.IndId = null;
            Db.Set<CORAccount>().Update(corAcc);
        }
        
        // Every tracked edit above is committed in this single save.
        Db.Set<CORInd>().Update(corInd);
        await Db.SaveChangesAsync();

        if (corAcc != null)
        {
            // An inactive account gets an expire-{id} cache entry, and an active one has that
            // entry evicted.
            if (!corAcc.Active)
            {
                Cache.Get($"expire-{corAcc.Id}", () => "expire", AttainCache.EvictInterval);
            }
            else
            {
                Cache.Evict($"expire-{corAcc.Id}");
            }
        }

        // A status change evicts the feature and layout caches by key alone, unlike the
        // per-account evictions above.
        if (ind.Status != null && oldStatusId != ind.Status.Id)
        {
            Cache.Evict("features-for-account");
            Cache.Evict("layouts-for-account");
        }
        if (ind.HasLinkedAccount && ind.LinkedAccount != null)
        {
            ind.LinkedAccount.AccId = corAcc?.Id ?? default;
            ind.LinkedAccount.RemoteAccountUID = corAcc?.UniqueId ?? Guid.Empty;
        }

        // The returned model is reloaded from storage, so it reflects the saved state rather than
        // the input. Id and Version are taken from the entity.
        ind = await GetAsync(corInd.Id);
        ind.Id = corInd.Id;
        ind.Version = corInd.Version;
        if (recalcPeerViewAccess) await Utility.Security.RecalcPeerViewAccessIfNeededAsync(corInd.Id, true);
        // When the live date or approval flag changed, approval is recalculated for the
        // individual. Pending-approval notifications are then refreshed for each open parent
        // linked with the Collaborator flag and for the individual, along with the individual's
        // overdue notifications.
        if (recalcExpiredTemporaryPasswordCacheEntry)
        {
            if ((ind.LinkedAccount?.LiveDate ?? new DateTime()) < DateTime.UtcNow) await Utility.Achievements.RecalculateApprovalForIndIdAsync(ind.Id);
            else await Utility.Achievements.RecalculateApprovalForIndIdAsync(ind.Id);

            foreach (var parentIndId in Db.Set<CORIndToInd>()
                        .Where(x => x.ChildId == ind.Id && x.Role.Mask.HasFlag(Role.Collaborator) && x.Parent.Status.Open)
                        .Select(x => x.ParentId).ToList())
            {
                Utility.Notifications.UpdatePendingApprovalNotificationByIndividual(parentIndId, true);
            }

            Utility.Notifications.UpdatePendingApprovalNotificationByIndividual(ind.Id, true);
            Utility.Notifications.UpdateAchEndDatesOverdueNotificationByIndividual(ind.Id, true);
            Utility.Notifications.UpdateAchIndicatorsOverdueNotificationByIndividual(ind.Id, true);
        }

        return new UpdateModel<IndModel> { Item = ind, Changes = changes };
    }
}
