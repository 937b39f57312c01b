/*
 * Applies validated feed updates to existing accounts one row at a time, saving each row on its
 * own so one failing row does not block the rest. For each pending item it finds the account
 * through its associate id mapping. It picks a reactivation or deactivation path from the
 * account's active flag and the individual's open status, copies names, syncs the ADFS identity
 * and reconciles the manager link, then saves. A successful save marks the item Loaded and writes
 * info entries through ExtLog. Any exception detaches pending changes and marks the item Error.
 * CanEtlSetManager decides whether feed managers may overwrite existing ones, and _authenticator
 * must already be set by InitializeValidation.
 */
using Attain.Contract.Enums;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Attain;
using Attain.Contract;
using Attain.Core.Utility;


namespace Attain.Core.Utility;

public partial class EtlUtilityService : UtilityService, IEtlUtilityService
{
    /// <summary>
    /// Returns true if any item's save wrote changes; otherwise it returns the value the caller
    /// passed for process. The flag is only ever raised here, never cleared.
    /// </summary>
    private async Task<bool> LoadUpdatesAsync(ICollection<EtlIndividualModel> updates, int extractId, bool process)
    {

        // Read once per run; it gates whether inactive accounts are switched back to active in the
        // first two reactivation branches.
        var activateAccounts = Db.Set<REFSetting>().GetSetting<bool>(x => x.EtlActivateAccounts);

        // Skipping Error and Loaded keeps items failed by validation, and items already loaded,
        // from being applied again.
        foreach (var item in updates.Where(x => x.Status != EtlStatus.Error && x.Status != EtlStatus.Loaded))
        {
            try
            {
                // These lists are passed by reference to CancelOrMoveAchievements when the
                // individual is closed, and they are read only after a successful save to write
                // achievement log entries.
                List<int> achToCancel = new List<int>();
                List<int> achToUnknown = new List<int>();
                var achToMove = new Tuple<MovedAchIds, List<int>>(new MovedAchIds(), new List<int>());

                // The `!` means a missing mapping row throws NullReferenceException here, and the
                // general catch below then marks the item Error. Ind and its Status are included
                // because the branch choice and the name updates read them.
                var acc = Db.Set<EXTUserToAccount>()
                    .Include(x => x.Account).ThenInclude(x => x.Ind).ThenInclude(x => x.Status)
                    .FirstOrDefault(x => x.InternalId == item.InternalId)!.Account;

                // Accounts with RoleId 1 are left untouched. Their item status is not changed, so
                // they end up neither Loaded nor Error.
                if (acc.RoleId == 1)
                    continue;

                // Both values are captured before any change, so later assignments do not affect
                // which branch runs. isOpen is null when the account has no individual.
                var isActive = acc.Active;
                var isOpen = acc.Ind?.Status.Open;

                // The trimmed feed email becomes the login; a null email sets a null login.
                acc.Login = item.Email?.Trim();
                acc.EtlIssue = false;

                // RALDEDEX: Reactivating if recovered. This is done regardless the setting activateAccounts for update.
                if (isActive is false && isOpen == false)
                {
                    // The two inner checks are independent. The account can be reactivated, the
                    // individual reopened, both or neither, and Mode becomes Reactivate if either
                    // happens.
                    if (activateAccounts && !item.Unauthorized)
                    {
                        item.Mode = EtlMode.Reactivate;
                        acc.Active = true;
                    }

                    // Visible is compared as text, so any value other than "0" counts as visible,
                    // including null when the field is absent.
                    if (item.Visible != "0")
                    {
                        item.Mode = EtlMode.Reactivate;
                        acc.Ind!.Status = Db.Set<REFStatus>().FirstOrDefault(x => x.InternalRef == "12")!;
                    }
                }
                // RALDEDEX: Reactivating if account remains inactive and individual is recovered. This is done regardless the setting activateAccounts for update.
                else if (isActive is false && isOpen is true)
                {
                    if (activateAccounts && !item.Unauthorized)
                    {
                        item.Mode = EtlMode.Reactivate;
                        acc.Active = true;
                    }

                    // Here the account may be reactivated while the individual is closed in the
                    // same pass, and the individual's id is handed to CancelOrMoveAchievements.
                    if (item.Visible == "0")
                    {
                        acc.Ind!.Status = Db.Set<REFStatus>().FirstOrDefault(x => x.InternalRef == "13")!;
                        CancelOrMoveAchievements(ref achToCancel, ref achToUnknown, ref achToMove, (int)acc.IndId!);
                    }
                }
                // RALDEDEX: No individual for that acc, and acc is inactive. Just reactivate the account because ind is null.
                else if (isActive is false && isOpen is null && !item.Unauthorized)
                {
                    // Unlike the two branches above, this one does not consult activateAccounts;
                    // only Unauthorized blocks it.
                    item.Mode = EtlMode.Reactivate;
                    acc.Active = true;
                    Log.Warning($"RALDEDEX: Account {acc.Login} with no individual was handled by ETL. The individual may need to be created for this account. Review the data.");
                }

                // RALDEDEX: Reactivating the individual if account is active and the individual is visible again.
                else if (isActive is true && isOpen is false)
                {
                    // The account is already active, so only the individual's status can change; a
                    // non-visible row here changes nothing in this chain.
                    if (item.Visible != "0")
                    {
                        item.Mode = EtlMode.Reactivate;
                        acc.Ind!.Status = Db.Set<REFStatus>().FirstOrDefault(x => x.InternalRef == "12")!;
                    }
                }
                // RALDEDEX: Updating and deactivating if account is active but no longer visible.
                else if (isActive is true && isOpen is true && item.Visible == "0")
                {
                    // An active account with an open but no longer visible individual keeps its
                    // active flag; only the individual is closed. An active, open, visible account
                    // matches none of these branches and only receives the field updates below.
                    acc.Ind!.Status = Db.Set<REFStatus>().FirstOrDefault(x => x.InternalRef == "13")!;
                    CancelOrMoveAchievements(ref achToCancel, ref achToUnknown, ref achToMove, (int)acc.IndId!);
                }

                // Names are copied on every path, including reactivation and deactivation. Empty
                // display name, prefix and suffix are stored as null via NullIfEmpty, while first
                // and last names are copied as given.
                if (acc.Ind is not null)
                {
                    acc.Ind.FirstName = item.FirstName;
                    acc.Ind.LastName = item.LastName;
                    acc.Ind.PreferredName = item.DisplayName.NullIfEmpty();
                    acc.Ind.Prefix = item.NamePrefix.NullIfEmpty();
                    acc.Ind.Suffix = item.NameSuffix.NullIfEmpty();
                }


                // The identity is only synced when an ADFS authenticator was found and both single
                // sign-on and ADFS are enabled. An existing identity is overwritten with the feed
                // login; otherwise a new one is added.
                if (_authenticator is not null)
                {
                    if (AttainSettings.Authentication?.SingleSignOn == true &&  AttainSettings.Authentication?.UseAdfs == true)
                    {
                        AccountIdentity? accIdentity = Db.Set<AccountIdentity>().FirstOrDefault(x => x.AccountId == acc!.Id && x.AuthenticatorId == _authenticator!.Id);
                        if (accIdentity is not null)
                        {
                            accIdentity!.Identity = item.Login!;
                        }
                        else
                        {
                            Db.Set<AccountIdentity>().Add(new AccountIdentity
                            {
                                Account = acc!,
                                AuthenticatorId = _authenticator!.Id,
                                Identity = item.Login!
                            });
                        }

                    }
                }

                // An Ignore item that has a manager id skips manager handling entirely, because
                // the else branch below only covers an empty manager id.
                if (!string.IsNullOrWhiteSpace(item.ManagerInternalId) && item.Status != EtlStatus.Ignore)
                {
                    // As with the account lookup, an unmapped manager id throws and the item
                    // becomes Error.
                    var managerAcc = Db.Set<EXTUserToAccount>().Include(x => x.Account).ThenInclude(x => x.Ind).FirstOrDefault(x => x.InternalId == item.ManagerInternalId)!.Account;

                    // Nothing changes when the exact manager link already exists. Otherwise the
                    // first existing manager link is repointed, or a new one is added, subject to
                    // CanEtlSetManager.
                    if (Db.Set<CORIndToInd>().Count(x => x.ChildId == acc.IndId && x.ParentId == managerAcc.IndId && x.Role.Mask == Role.Manager && x.LinkTypeId == 13) <= 0)
                    {
                        // An exception from this check aborts the item through the catch blocks
                        // below.
                        await Utility.Links.RelationLoopExistsAsync<IndItemLinkedModel>(managerAcc.IndId!.Value, acc.IndId!.Value, "ind");

                        var relations = Db.Set<CORIndToInd>()
                            .Include(x => x.Parent)
                            .Where(x => x.ChildId == acc.Ind!.Id && x.Role.Mask == Role.Manager && x.LinkTypeId == 13)
                            .ToList();

                        // Only the first relation is updated or compared; extra manager links are
                        // reported but left in place.
                        if (relations.Count > 1)
                        {
                            Log.Warning($"RALDEDEX: More than one manager assigned to user {item.Email}.");
                            ExtLog("multiple-managers", $"There is more than one manager in the database for user {item.Email}.", extractId, item.RowId);
                        }

                        var relation = relations.FirstOrDefault();
                        if (relation is not null)
                        {
                            // When allowed, the existing link is repointed to the feed manager
                            // instead of a second link being added. Its role and link type are
                            // reset to the values used for new links.
                            if (CanEtlSetManager(extractId, item))
                            {
                                relation.ParentId = managerAcc.Ind!.Id;
                                relation.RoleId = 5;
                                relation.LinkTypeId = 13;
                            }
                            else if (relation.ParentId != managerAcc.Ind!.Id)
                            {
                                // When the feed may not set the manager and the link already
                                // points elsewhere, the feed value is dropped. The drop is logged
                                // as ManagerOverriddenManually, with the account id in the entry's
                                // JSON data.
                                var addingErr = $"A manager from the feed ({managerAcc.Login}) was ignored because an administrator changed the manager manually to {relation.Parent.FirstName} {relation.Parent.LastName} (IndId: {relation.ParentId})";
                                Log.Warning($"RALDEDEX: {addingErr} for user {item.Email} (InternalId: {item.InternalId}).");
                                ExtLog("update-error", addingErr, extractId, item.RowId, EtlErrorType.ManagerOverriddenManually, acc.Id);
                            }
                        }
                        else if (CanEtlSetManager(extractId, item))
                        {
                            // No manager link exists yet and the feed may set one, so a new link
                            // is created.
                            Db.Set<CORIndToInd>().Add(new CORIndToInd
                            {
                                ChildId = acc.Ind!.Id,
                                ParentId = managerAcc.Ind!.Id,
                                RoleId = 5,
                                LinkTypeId = 13
                            });
                        }
                        else
                        {
                            // The feed may not set the manager and no link exists, so the feed
                            // manager is logged as overridden rather than added.
                            var addingErr = $"A manager from the feed ({managerAcc.Login}) was ignored because an administrator manually removed the existing manager";
                            Log.Warning($"RALDEDEX: {addingErr} for user {item.Email} (InternalId: {item.InternalId}).");
                            ExtLog("update-error", addingErr, extractId, item.RowId, EtlErrorType.ManagerOverriddenManually, acc.Id);
                        }
                    }
                }
                else if (string.IsNullOrWhiteSpace(item.ManagerInternalId))
                {
                    // An empty manager id clears every Manager-role link of the individual,
                    // whatever the link type, when CanEtlSetManager allows it. The query is
                    // deferred, so the removal loop, Count() and FirstOrDefault() each run it
                    // against the database.
                    var relations = Db.Set<CORIndToInd>()
                                .Include(x => x.Parent)
                                .Where(x => x.ChildId == acc.IndId && x.Role.Mask == Role.Manager);

                    if (CanEtlSetManager(extractId, item))
                    {
                        foreach (var rel in relations)
                            Db.Set<CORIndToInd>().Remove(rel);
                    }
                    else
                    {
                        // Do not load manager because it was added internally (e.g. merge internal participants) or be manually set by an administrator
                        if (relations.Count() > 0)
                        {
                            // Only the first remaining manager is named in the log message.
                            var parent = relations.FirstOrDefault()!.Parent;
                            var addingErr = $"A empty manager from the feed was ignored because an administrator set the manager manually to {parent.FirstName} {parent.LastName} (IndId: {parent.Id})";
                            Log.Warning($"RALDEDEX: {addingErr} for user {item.Email} (InternalId: {item.InternalId}).");
                            ExtLog("update-error", addingErr, extractId, item.RowId, EtlErrorType.ManagerOverriddenManually, acc.Id);
                        }
                    }
                }
                

                // ExtLog also saves the context, so entries written earlier in this iteration are
                // already persisted. When nothing is left to write, this returns 0, and the item
                // keeps its status and gets no info or achievement entries.
                if (await Db.SaveChangesAsync() > 0)
                {
                    process = true;
                    item.Status = EtlStatus.Loaded;

                    // The log kind follows Mode, which the branches above set to Reactivate; other
                    // items keep the Mode they arrived with.
                    if (item.Mode == EtlMode.Reactivate)
                    {
                        ExtLog("reactivate-info", $"Reactivated user {acc.Ind?.FirstName} {acc.Ind?.LastName} with associate_id: {item.InternalId ?? "[not set]"}.", extractId, item.RowId);
                    }
                    else
                    {
                        ExtLog("update-info", $"Updated user {acc.Ind?.FirstName} {acc.Ind?.LastName} with associate_id: {item.InternalId ?? "[not set]"}.", extractId, item.RowId);
                    }

                        // Achievement entries are written only after the account save has reported
                        // changes.
                        if (achToCancel.Count > 0)
                        {
                            ExtLog("deactivate-achievements", "Deactivated (Cancelled) achievements of user " + acc.Login + ": " + string.Join(", ", achToCancel), extractId, item.RowId);
                        }

                        if (achToUnknown.Count > 0)
                        {
                            ExtLog("deactivate-achievements", "Deactivated (changed to Unknown) achievements of user " + acc.Login + ": " + string.Join(", ", achToUnknown), extractId, item.RowId);
                        }

                        if (achToMove.Item2.Count > 0)
                        {
                            Log.Info("RALDEDEX: Processing approval data for transferred items in ETL (LoadUpdates). AchievementIds: " + string.Join(",", achToMove.Item2));

                            // Approval data is set for each transferred achievement one by one,
                            // after the account changes are saved.
                            foreach (var achId in achToMove.Item2)
                                Utility.Achievements.SetAndSaveApprovalData(achId);

                            var moveAch = achToMove.Item1;
                            ExtLog("transfer-achievements", $"Transferred achievements of user {acc.Login} to the manager {moveAch.ManagerName} ({moveAch.ManagerId}): {string.Join(", ", achToMove.Item2)}", extractId, item.RowId);
                        }
                }

            }
            catch (ValidationException ex)
            {
                // Pending changes are detached before logging because ExtLog calls SaveChanges on
                // the same context. Without this, the failed item's partial edits would be saved
                // along with the error entry or with the next item.
                foreach (var entry in Db.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList()) entry.State = EntityState.Detached;
                // Failures while logging are swallowed so one item cannot stop the loop; the item
                // is still marked Error.
                try { LogInternalValidationError(ex, item, extractId, item.Mode == EtlMode.Reactivate ? "reactivate-error" : "update-error"); Log.Error(ex, ""); } catch { }
                item.Status = EtlStatus.Error;
            }
            catch (Exception ex)
            {
                // The same recovery applies to any other exception, including a missing account or
                // manager mapping.
                foreach (var entry in Db.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList()) entry.State = EntityState.Detached;
                try { LogInternalError(ex, item, extractId, item.Mode == EtlMode.Reactivate ? "reactivate-error" : "update-error"); Log.Error(ex, ""); } catch { }
                item.Status = EtlStatus.Error;
            }
        }

        return process;
    }
}
