/*
 * Links the individuals of an ETL feed to existing accounts by email, then re-checks accounts
 * already flagged with a merge conflict. Feed entries whose InternalId is not yet in
 * EXTUserToAccount are matched case-insensitively on email against account logins. A single match
 * whose account has no identifier gets a new EXTUserToAccount row and is checked with
 * ValidateMerge; its manual lock is cleared, and its MergeConflict flag and EtlIssue are set or
 * cleared by the outcome. Feed entries of flagged accounts are then marked MergeConflict, and
 * flagged accounts outside this run's email matches are re-validated and unflagged when nothing
 * differs. The method returns the account and identifier pairs linked in this run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;

namespace Attain.Core.Utility
{
    /// <summary>
    ///  CoreService for Etl business logic
    /// </summary>
    public partial class EtlUtilityService : UtilityService, IEtlUtilityService
    {
        #region Aspect Layer
        #region advices
        #region Get
        [LogBefore("merge feed with accounts")]
        private List<Tuple<AccountBasicModel, string>> MergeFeedWithAccounts(IEnumerable<EtlIndividualModel> extUsers, int extractId)
        {
            // Every identifier is lower-cased, so the comparison with the feed ignores case.
            var attainExtInternalIds = Db.Set<EXTUserToAccount>().Select(x => x.InternalId.ToLower()).ToList();
            // Except also drops duplicates, so an InternalId that appears twice in the feed is
            // listed once here.
            var notExistingIdentifiers = extUsers.Select(x => x.InternalId.ToLower()).ToList().Except(attainExtInternalIds).ToList();
            var feedToMerge = extUsers.Where(x => notExistingIdentifiers.Contains(x.InternalId.ToLower()));

            // Feed entries without an email cannot match a login and are left out.
            var extUsersNotExistingInAttainEmails = feedToMerge.Where(x => x.Email != null).Select(x => x.Email.ToLower()).ToList();
            // AccName is the lower-cased login. It is used below to look the email up again, and
            // it is the name in the returned pairs.
            var attainAccountsToMerge =
                Db.Set<CORAccount>()
                .Where(x => extUsersNotExistingInAttainEmails.Contains(x.Login.ToLower()))
                .ToList()
                .Select(x => new AccountBasicModel { AccId = x.Id, AccName = x.Login.ToLower() }).ToList();

            var accountsAndIdentifiersMerged = new List<Tuple<AccountBasicModel, string>>();

            foreach (AccountBasicModel accToMerge in attainAccountsToMerge)
            {
                // The email is searched across the whole feed, not only among unlinked entries. So
                // two feed rows that share an email count as a duplicate, and the account is
                // skipped, even when one of them is already linked.
                var result = extUsers.Where(x => string.Equals(x.Email, accToMerge.AccName, StringComparison.OrdinalIgnoreCase));
                if (result.Count() == 1)
                {
                    var extUserObj = result.First();
                    // An account that already has an identifier is never relinked; the differing
                    // identifier is only logged as uniqueid-conflict.
                    var accIdentifier = Db.Set<EXTUserToAccount>().Where(x => x.AccountId == accToMerge.AccId).FirstOrDefault();

                    if (accIdentifier != null)
                    {
                        ExtLog(
                            "uniqueid-conflict", $"There is an Associate Id conflict for account {accToMerge.AccName}. Existing Associate Id: {accIdentifier.InternalId}, new Associate Id: {extUserObj.InternalId}.",
                            extractId,
                            0
                        );
                    }
                    else
                    {
                        // The link is staged before validation and is saved by the SaveChanges in
                        // whichever branch follows.
                        Db.Set<EXTUserToAccount>().Add(new EXTUserToAccount() { AccountId = accToMerge.AccId, InternalId = extUserObj.InternalId });

                        ValidateMerge(extUserObj, accToMerge.AccId);

                        var acc = Db.Set<CORAccount>().Single(x => x.Id == accToMerge.AccId);

                        // The branch is chosen by the errors now on extUserObj, not by the value
                        // ValidateMerge returns. Either way the account's manual lock is cleared.
                        if (extUserObj.Errors.Count > 0)
                        {
                            extUserObj.Status = EtlStatus.MergeConflict;

                            acc.ManualLockTime = null;
                            // The |= sets the MergeConflict bit and leaves the other
                            // RaldedexStatus bits as they were.
                            acc.RaldedexStatus |= RaldedexStatus.MergeConflict;
                            acc.EtlIssue = true;
                            Db.SaveChanges();

                            ExtLog(
                                "manual-error", $"There is a new Merge Conflict for account {acc.Login}. Manual Lock Time has been removed but the data has not been merged. Verify the data.",
                                extractId,
                                0,
                                acc.Id,
                                acc.Login
                            );
                        }
                        else
                        {
                            acc.ManualLockTime = null;
                            // The &= ~ clears only the MergeConflict bit.
                            acc.RaldedexStatus &= ~RaldedexStatus.MergeConflict;
                            acc.EtlIssue = false;
                            Db.SaveChanges();

                            ExtLog(
                                "manual-error", $"The account has been successfully merged with Identifier {extUserObj.InternalId} and Manual Lock Time has been removed.",
                                extractId,
                                0,
                                acc.Id,
                                acc.Login
                            );
                        }

                        // The pair is recorded in both branches, since the link exists whether or
                        // not the data conflicted.
                        accountsAndIdentifiersMerged.Add(new Tuple<AccountBasicModel, string>(new AccountBasicModel { AccId = accToMerge.AccId, AccName = accToMerge.AccName }, extUserObj.InternalId));

                        Log.Info($"RALDEDEX: Merged account {accToMerge.AccName} with Identifier {extUserObj.InternalId} in EtlService.MergeFeedWithAccounts.");
                    }

                }
                else
                {
                    // Reached when zero or several feed entries have this email; the account stays
                    // unlinked.
                    Log.Warning($"RALDEDEX: Potential duplicate while merging Feed with Attain in EtlService.MergeFeedWithAccounts. There are {result.Count()} ext users with email {accToMerge.AccName}.");
                }
            }

            // This is read after the saves above, so it covers accounts flagged in this run as
            // well as those flagged earlier.
            var accConflictIds = Db.Set<EXTUserToAccount>()
                            .Where(x => x.Account.RaldedexStatus.HasFlag(RaldedexStatus.MergeConflict))
                            .Select(x => x.InternalId.ToLower()).ToList();

            if (accConflictIds.Count > 0)
            {
                // Every feed entry whose identifier belongs to a flagged account is marked
                // MergeConflict, including entries this run did not touch.
                extUsers.Where(x => accConflictIds.Contains(x.InternalId.ToLower())).ToList().ForEach(x => x.Status = EtlStatus.MergeConflict);

                Log.Info($"RALDEDEX: Marked the following accounts as MergeConflict in EtlService.MergeFeedWithAccounts: {string.Join(",", accConflictIds)}.");
            }

            if (accountsAndIdentifiersMerged.Count == 0)
            {
                Log.Info("RALDEDEX: No accounts to merge in EtlService.MergeFeedWithAccounts.");
            }

            // resolve leftovers
            var attainAccountsIdsToMerge = attainAccountsToMerge.Select(x => x.AccId).ToList();

            // This excludes every account matched by email in the first loop, whether it was
            // linked, skipped as a duplicate or stopped by an identifier conflict.
            var attainAccountsWithMergeConflict =
                    Db.Set<CORAccount>()
                .Where(x => x.RaldedexStatus.HasFlag(RaldedexStatus.MergeConflict) && !attainAccountsIdsToMerge.Contains(x.Id))
                .ToList();

            foreach (var acc in attainAccountsWithMergeConflict)
            {
                // A flagged account with no identifier link cannot be compared with the feed, so
                // it is logged and left flagged.
                var accIdentifier = Db.Set<EXTUserToAccount>().Where(x => x.AccountId == acc.Id).FirstOrDefault();

                if (accIdentifier is null)
                {
                    Log.Warning($"RALDEDEX: Trying to analyze MergeConflict of account {acc.Login} but the Identifier doesn't exist in ExtUserToAccount. Is there a duplicate in the feed or other issue?");
                    continue;
                }

                var result = extUsers.Where(x => x.InternalId.Equals(accIdentifier.InternalId, StringComparison.OrdinalIgnoreCase));

                // When the identifier is missing from the feed or appears more than once, the
                // account is left as it is.
                if (result.Count() != 1)
                {
                    Log.Info($"RALDEDEX: Trying to analyze MergeConflict of account {acc.Login} but the Identifier doesn't exist in the feed or there is a duplicate. The account should be deactivated in next step.");
                    continue;
                }

                var extUserObj = result.Single();

                // Here the errors returned by ValidateMerge decide the result. With none, the flag
                // and EtlIssue are cleared; ManualLockTime is not touched on this path.
                if (ValidateMerge(extUserObj, acc.Id).Count() == 0)
                {
                    acc.RaldedexStatus &= ~RaldedexStatus.MergeConflict;
                    acc.EtlIssue = false;
                    Db.SaveChanges();

                    Log.Info($"Removed MergeConflict of account {acc.Login} because all the data now matches and are the same like in the feed.");

                    ExtLog(
                        "manual-error", $"The account has been successfully merged with the feed and the merge conflict no longer exists.",
                        extractId,
                        0,
                        acc.Id,
                        acc.Login
                    );
                }
                else
                {
                    // While the data still differs, only the feed entry is marked, and the account
                    // keeps its flag.
                    extUserObj.Status = EtlStatus.MergeConflict;

                    ExtLog(
                        "manual-error", $"There is an outstanding Merge Conflict for account {acc.Login} that requires your attention. Verify the data.",
                        extractId,
                        0,
                        acc.Id,
                        acc.Login
                    );
                }
            }

            return accountsAndIdentifiersMerged;
        }
        #endregion
        #endregion
        #endregion
    }
}
