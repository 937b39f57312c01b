/*
 * Takes accounts out of service after an extract is processed. LoadDeactivatesAsync handles each
 * pending deactivation row: it turns the account off, clears its ETL flags, and closes the
 * individual. First it lets CancelOrMoveAchievements cancel, mark Unknown or hand to the manager
 * any achievements the individual alone holds. DeactivateAccounts is a later sweep over three
 * groups: deactivation rows left in Error, update rows failing the email or hierarchy filter
 * (judged with AttainHierarchyAuthorized), and accounts whose manual lock has expired. It saves
 * all of them at once. Every deactivation point here also calls Cache.Get with the key
 * expire-{Id}.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Cache;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Utility
{
    public partial class EtlUtilityService : UtilityService, IEtlUtilityService
    {
        #region deactivates

        [LogBefore("deactivate ETL accounts")]
        private void DeactivateAccounts(ICollection<EtlIndividualModel> deactivates, ICollection<EtlIndividualModel> updates, int extractId)
        {
            // First pass: deactivation rows that ended in Error. As the log text says, only the
            // account is turned off here; the individual and its achievements are left as they
            // are. Rows without a link are skipped, as are accounts that are administrators or
            // already inactive.
            foreach (EtlIndividualModel item in deactivates.Where(x => x.Status == EtlStatus.Error))
            {
                try
                {
                    CORAccount acc = Db.Set<EXTUserToAccount>().Include(x => x.Account).ThenInclude(x => x.Role).Include(x => x.Account).ThenInclude(x => x.Ind).FirstOrDefault(x => x.InternalId == item.InternalId)?.Account;
                    if (acc is null)
                        continue;
                    if (acc.Role.Mask.HasFlag(Role.Administrator))
                        continue;

                    if (acc.Active)
                    {
                        acc.Active = false;
                        Cache.Get($"expire-{acc.Id}", () => acc.UniqueId.ToString(), AttainCache.EvictInterval);
                        ExtLog("deactivate-acc-info", $"The account {acc.Login} has been deactivated because it's no longer exists in the feed however there are errors that don't allow the Individual to be deactivated.", extractId, item.RowId, acc?.Id);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged and the loop continues. Any change already made to
                    // the tracked account is still saved by the SaveChanges at the end.
                    Log.Error(ex, "{0}", ex.Message);
                }
            }

            // forbiddens
            foreach (EtlIndividualModel item in updates.Where(x => x.Unauthorized))
            {
                // Second pass: update rows flagged Unauthorized. The email check comes first; if
                // it deactivates the account, Active becomes false and the hierarchy branch is
                // skipped, so each account gets at most one log entry here.
                try
                {
                    CORAccount acc = Db.Set<EXTUserToAccount>().Include(x => x.Account.Role).Include(x => x.Account.Ind).FirstOrDefault(x => x.InternalId == item.InternalId)?.Account;
                    if (acc is null)
                        continue;
                    if (acc.Role.Mask.HasFlag(Role.Administrator))
                        continue;

                    if (item.UnauthorizedEmail && acc.Active)
                    {
                        acc.Active = false;
                        Cache.Get($"expire-{acc.Id}", () => acc.UniqueId.ToString(), AttainCache.EvictInterval);
                        ExtLog("deactivate-acc-info", $"The account doesn't qualify to Email Filter and has been deactivated.", extractId, 0, EtlErrorType.UnauthorizedEmail, acc.Id);
                    }

                    // A hierarchy failure deactivates the account only when none of the
                    // individuals above its individual has a login in the hierarchy filters. For
                    // example, a flagged user with a filtered login somewhere above stays active.
                    if (item.UnauthorizedHierarchy && !AttainHierarchyAuthorized(acc) && acc.Active)
                    {
                        acc.Active = false;
                        Cache.Get($"expire-{acc.Id}", () => acc.UniqueId.ToString(), AttainCache.EvictInterval);
                        ExtLog("deactivate-acc-info", $"The account doesn't qualify to Hierarchy Filter and has been deactivated.", extractId, 0, EtlErrorType.UnauthorizedHierarchy, acc.Id);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "{0}", ex.Message);
                }
            }

            // Third pass, independent of the feed: every active, non-ignored account whose
            // ManualLockTime lies in the past is deactivated, except administrators. Accounts with
            // no ManualLockTime drop out because comparing null with the current time is false.
            // The query is run to a list before the loop.
            foreach (CORAccount acc in Db.Set<CORAccount>().Include(x => x.Role).Where(x => x.ManualLockTime < DateTime.UtcNow && x.Active == true && x.IgnoreEtl == false).ToList())
            {
                try
                {
                    if (acc.Role.Mask.HasFlag(Role.Administrator))
                        continue;
                    acc.Active = false;
                    Cache.Get($"expire-{acc.Id}", () => acc.UniqueId.ToString(), AttainCache.EvictInterval);
                    ExtLog("deactivate-acc-info", $"The account doesn't exist in the feed and has been deactivated. You can renew in user profile.", extractId, 0, EtlErrorType.AccountDoesNotExistInFeed, acc.Id);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "{0}", ex.Message);
                }
            }

            // One save covers all three passes; nothing above is persisted until this call.
            Db.SaveChanges();
        }

        /// <summary>
        /// Returns true when at least one individual recorded above the account's individual
        /// (Direction.Above, with the account's individual as Ind2) has an account whose lowercased
        /// login appears in the hierarchy filters. The manager ids are deduplicated in memory, then
        /// used in a second query.
        /// </summary>
        private bool AttainHierarchyAuthorized(CORAccount acc)
        {
            var filters = GetHierarchyFilters();
            var allManagersIndIds = Db.Set<CORIndToIndInheritance>().Where(x => x.Ind2Id == acc.IndId && x.Direction == Direction.Above).Select(x => x.Ind1Id).ToList().Distinct();
            int count = Db.Set<CORAccount>().Include(x => x.Ind).Where(x => x.Ind != null && allManagersIndIds.Contains((int)x.IndId)).Select(x => x.Login.ToLower()).ToList().Intersect(filters).Count();
            return count > 0;
        }

        [LogBefore("load ETL deactivates")]
        private async Task<bool> LoadDeactivatesAsync(ICollection<EtlIndividualModel> deactivates, int extractId, bool process)
        {
            // Only rows that are neither Loaded nor in Error are processed, so calling this again
            // does not repeat work for rows already handled.
            foreach (EtlIndividualModel item in deactivates.Where(x => x.Status != EtlStatus.Error && x.Status != EtlStatus.Loaded))
            {
                CORAccount acc = null;
                try
                {
                    // These are filled by CancelOrMoveAchievements through its ref parameters and
                    // read after the save for logging. Item1 of the tuple receives the manager's
                    // id and name.
                    List<int> cancelledAchIds = new List<int>();
                    List<int> unknownedAchIds = new List<int>();
                    var movedAchIds = new Tuple<MovedAchIds, List<int>>(new MovedAchIds(), new List<int>());

                    acc = Db.Set<CORAccount>().Include(x => x.Ind).FirstOrDefault(x => x.Id == item.AccountId);
                    if (acc.RoleId == 1)
                        continue;

                    // The account is turned off and its EtlIssue flag cleared. The MergeConflict
                    // bit is removed from RaldedexStatus while the other bits are kept; for
                    // example, MergeConflict plus one other flag leaves only that other flag.
                    acc.Active = false;
                    acc.EtlIssue = false;
                    acc.RaldedexStatus &= ~RaldedexStatus.MergeConflict;

                    // Achievement handling and the status change apply only when the account has
                    // an individual; an account without one is only deactivated.
                    if (acc.Ind != null)
                    {
                        int indId = (int)acc.IndId;

                        CancelOrMoveAchievements(ref cancelledAchIds, ref unknownedAchIds, ref movedAchIds, indId);

                        // update ind
                        acc.Ind.Status = Db.Set<REFStatus>().FirstOrDefault(x => x.InternalRef == "13");
                    }

                    // The row becomes Loaded, process becomes true and the logs are written only
                    // when the save changed at least one row. Otherwise the row stays pending and
                    // process keeps its incoming value.
                    if (await Db.SaveChangesAsync() > 0)
                    {
                        Cache.Get($"expire-{acc.Id}", () => acc.UniqueId.ToString(), AttainCache.EvictInterval);

                        process = true;
                        item.Status = EtlStatus.Loaded;

                        // log
                        ExtLog("deactivate-info", $"Deactivated user {acc.Login} with associate_id: {item.InternalId ?? "[not set]"}.", extractId, item.RowId, acc?.Id);

                        if (cancelledAchIds.Count > 0)
                            ExtLog("deactivate-achievements", $"Deactivated (Cancelled) achievements of user {acc.Login}: {string.Join(", ", cancelledAchIds)}", extractId, item.RowId);
                        if (unknownedAchIds.Count > 0)
                            ExtLog("deactivate-achievements", $"Deactivated (changed to Unknown) achievements of user {acc.Login}#: {string.Join(", ", unknownedAchIds)}", extractId, item.RowId);
                        // Approval data is set for each transferred achievement only after the
                        // save, so the reassigned owner links are already stored.
                        if (movedAchIds.Item2.Count > 0)
                        {
                            Log.Info("RALDEDEX: Processing approval data for transferred items in ETL (LoadDeactivates). AchievementIds: " + string.Join(",", movedAchIds.Item2));
                            foreach (var achId in movedAchIds.Item2)
                            {
                                Utility.Achievements.SetAndSaveApprovalData(achId);
                            }

                            var mData = movedAchIds.Item1;
                            ExtLog("transfer-achievements", $"Transferred achievements of user {acc.Login} to the manager {mData.ManagerName} ({mData.ManagerId}): {string.Join(", ", movedAchIds.Item2)}", extractId, item.RowId);
                        }
                    }
                }
                catch (ValidationException ex)
                {
                    // Validation errors and other errors both mark the row Error; they differ only
                    // in how the failure is logged. A failure while logging is swallowed, so the
                    // status is still set.
                    try
                    {
                        LogInternalValidationError(ex, item, extractId, "deactivate-error");
                        Log.Error(ex, "{0}", ex.Message);
                    }
                    catch { }
                    item.Status = EtlStatus.Error;
                }
                catch (Exception ex)
                {
                    try
                    {
                        LogInternalError(ex, item, extractId, "deactivate-error");
                        Log.Error(ex, "{0}", ex.Message);
                    }
                    catch { }
                    item.Status = EtlStatus.Error;
                }
            }
            return process;
        }
        #endregion //deactivates

        #region helpers
        /// <summary>
        /// Acts only on owner links to open achievements of the given individual that no other open
        /// individual is linked to. For example, an achievement also linked to a colleague with an
        /// open status is left untouched. The EtlActiveAchDeactivating setting picks transfer,
        /// Unknown or Cancel. An exception thrown here reaches the caller's catch, which marks the
        /// row Error.
        /// </summary>
        private void CancelOrMoveAchievements(ref List<int> cancelledAchIds, ref List<int> unknownedAchIds, ref Tuple<MovedAchIds, List<int>> movedAchIds, int indId)
        {
            var stCancelledCert = Db.Set<REFStatus>().FirstOrDefault(x => x.InternalRef == "7"); //Cancelled
            var stUnknownCert = Db.Set<REFStatus>().FirstOrDefault(x => x.InternalRef == "11"); //Unknown

            int etlActionToDeactivatedUserAchievements = Db.Set<REFSetting>().GetSetting<int>(x => x.EtlActiveAchDeactivating);

            // Takes the first manager link whose parent individual is open. Its id and full name
            // go into Item1 of movedAchIds whether or not a transfer happens.
            CORIndToInd deactUsrManager = Db.Set<CORIndToInd>().Include(child => child.Parent).FirstOrDefault(x => x.ChildId == indId && x.Parent.Status.Open == true && x.Role.Mask == Role.Manager);

            List<CORAchToInd> deactUsrAch = Db.Set<CORAchToInd>()
                                              .Include(x => x.Ach)
                                              .Where(x => x.IndId == indId && x.Role.Mask == Role.Owner && x.Ach.Status.Open)
                                              .ToList();

            if (deactUsrManager != null)
            {
                movedAchIds.Item1.ManagerId = deactUsrManager.Parent.Id;
                movedAchIds.Item1.ManagerName = string.Concat(deactUsrManager.Parent.FirstName, " ", deactUsrManager.Parent.LastName);
            }

            foreach (var a2i in deactUsrAch)
            {
                // Counts links from any other open individual, in any role, to the same
                // achievement.
                int hasMoreAch = Db.Set<CORAchToInd>()
                                    .Count(x => x.AchId == a2i.AchId && x.IndId != indId && x.Ind.Status.Open);

                if (hasMoreAch == 0)
                {
                    if (etlActionToDeactivatedUserAchievements == (int)DeactivateAchievementMode.TransferToManager) //Move to Manager
                    {
                        if (deactUsrManager is not null)
                        {
                            // The owner link is moved to the manager. Its role comes from
                            // E2M.LinkTypeIdToRoleId for the owner link type. Its permission level
                            // and masks come from the SECRoleToItemTypeToPermissionLevel row
                            // matching that role and the achievement's type, falling back to 4,
                            // Full and Read when no row matches.
                            var ach = Db.Set<CORAch>().FirstOrDefault(x => x.Id == a2i.AchId) ?? throw new Exception($"Achievement with ID {a2i.AchId} was not found.");
                            int tp = ApiConst.LinkType.Owner;
                            var roleId = E2M.LinkTypeIdToRoleId(tp);
                            var pl = Db.Set<SECRoleToItemTypeToPermissionLevel>().FirstOrDefault(x => x.RoleId == roleId && x.InheritanceRoleId == roleId && x.ItemType.Id == ach.TypeId);
                            int plId = pl?.PermissionLevelId ?? 4;
                            var plMk = pl?.PermissionLevel?.Mask ?? PermissionLevel.Full;
                            var plPer = pl?.PermissionMask ?? Permission.Read;

                            a2i.IndId = deactUsrManager.ParentId;
                            a2i.RoleId = roleId;
                            a2i.LinkTypeId = tp;
                            a2i.PermissionLevelId = plId;
                            a2i.PermissionLevelMask = plMk;
                            a2i.PermissionMask = plPer;

                            movedAchIds.Item2.Add(a2i.AchId);
                        }
                        else
                        {
                            // In transfer mode, having no open manager fails the whole individual
                            // rather than falling back to another mode.
                            throw new Exception("No manager to move the achievements to.");
                        }
                    }
                    else if (etlActionToDeactivatedUserAchievements == (int)DeactivateAchievementMode.ChangeToUnknown) //Unknown
                    {
                        if (stUnknownCert is null)
                        {
                            throw new Exception("REFStatus with InternalRef '11' (Unknown) was not found.");
                        }

                        a2i.Ach.StatusId = stUnknownCert.Id;
                        unknownedAchIds.Add(a2i.AchId);
                    }
                    else //Cancel (Also apply when the value of the setting is unknown)
                    {
                        if (stCancelledCert is null)
                        {
                            throw new Exception("REFStatus with InternalRef '7' (Cancelled) was not found.");
                        }

                        a2i.Ach.StatusId = stCancelledCert.Id;
                        cancelledAchIds.Add(a2i.AchId);
                    }
                }
            }
        }
        #endregion //helpers
    }
}
