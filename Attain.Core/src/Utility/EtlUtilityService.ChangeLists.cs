/*
 * Splits the feed rows of an extract and the stored accounts into three change lists, then flags
 * accounts whose rows failed. GetDeactivates finds accounts with no matching feed row. GetCreates
 * and GetUpdates take that list as input, split the remaining feed rows by whether their
 * InternalId already has an account link, and set each row's Mode. MarkEtlIssues runs later over
 * rows already in Error, sets EtlIssue on their accounts and saves once per row, so one failure
 * does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility
{
    public partial class EtlUtilityService : UtilityService, IEtlUtilityService
    {
        /// <summary>
        /// Gets list of users for Deactivation
        /// </summary>
        [LogBefore("get ETL deactivates")]
        private List<EtlIndividualModel> GetDeactivates(List<EtlIndividualModel> extUsers, List<string> ignoredEmails, List<string> existingIdentifiers)
        {

            // Candidates are accounts that are active or whose individual still has an open
            // status. Ignored logins, manually locked accounts and administrators are left out,
            // and all of these filters run in the database.
            var accounts = Db.Set<CORAccount>().Where(x => x.Active || (x.IndId.HasValue && x.Ind.Status.Open)).Where(x => !ignoredEmails.Contains(x.Login)).Where(x => x.ManualLockTime == null).Where(x => !x.Role.Mask.HasFlag(Role.Administrator));

            var existingAccounts = Db.Set<EXTUserToAccount>();

            // Left join to the feed link table. An account with no link yields one row with a null
            // InternalId, which makes it a candidate outright. The ToList before the last Where
            // ends the database query, so the check against the feed runs in memory and ignores
            // case. For example, a link 'AB12' with a feed row 'ab12' is kept out, while a link
            // whose id is absent from the feed is returned.
            var deactivateIndividuals = accounts.GroupJoin(existingAccounts, acc => acc.Id, ext => ext.AccountId, (acc, exts) => new { acc, exts })
                .SelectMany(x => x.exts.DefaultIfEmpty(), (x, y) => new EtlIndividualModel
                {
                    AccountId = x.acc.Id,
                    IndId = x.acc.IndId,
                    Email = x.acc.Login.ToLower(),
                    InternalId = y != null ? y.InternalId.ToLower() : null,
                }).ToList()
                .Where(x => x.InternalId == null || !extUsers.Any(y => y.InternalId.ToLower() == x.InternalId.ToLower())).ToList();
            // set mode to deactivate
            deactivateIndividuals.ForEach(x => x.Mode = EtlMode.Deactivate);
            return deactivateIndividuals;
        }


        /// <summary>
        /// Get lift of users for Creation
        /// </summary>
        [LogBefore("get ETL creates")]
        private List<EtlIndividualModel> GetCreates(List<EtlIndividualModel> extUsers
            , List<string> existingIdentifiers
            , List<EtlIndividualModel> deactivates
            , List<string> ignoredEmails)
        {
            var deactivatesIdentifiers = deactivates.Where(x => x.InternalId != null).Select(x => x.InternalId);
            // A feed row is a create when its InternalId has no stored link, it is not a
            // deactivation candidate and its email is not ignored; all three checks ignore case.
            var createIndividuals = extUsers.Where(x => !existingIdentifiers.Contains(x.InternalId, StringComparer.OrdinalIgnoreCase))
                .Where(x => !deactivatesIdentifiers.Contains(x.InternalId, StringComparer.OrdinalIgnoreCase))
                .Where(x => !ignoredEmails.Contains(x.Email, StringComparer.OrdinalIgnoreCase)).ToList();
            // set mode to Create
            createIndividuals.ForEach(x => x.Mode = EtlMode.Create);
            return createIndividuals;
        }

        /// <summary>
        /// Gets list of users for Updating
        /// </summary>
        [LogBefore("get ETL updates")]
        private List<EtlIndividualModel> GetUpdates(List<EtlIndividualModel> extUsers
            , List<string> existingIdentifiers
            , List<EtlIndividualModel> deactivates
            , List<string> ignoredEmails)
        {
            var deactivatesIdentifiers = deactivates.Where(x => x.InternalId != null).Select(x => x.InternalId);
            // Same filters as GetCreates, except that the InternalId must already be linked, and
            // rows already in Error are left out so they are not updated.
            var updateIndividuals = extUsers.Where(x => existingIdentifiers.Contains(x.InternalId, StringComparer.OrdinalIgnoreCase))
                .Where(x => !deactivatesIdentifiers.Contains(x.InternalId, StringComparer.OrdinalIgnoreCase))
                .Where(x => !ignoredEmails.Contains(x.Email, StringComparer.OrdinalIgnoreCase))
                .Where(x => x.Status != EtlStatus.Error)
                .ToList();
            // set mode to Edit
            updateIndividuals.ForEach(x => x.Mode = EtlMode.Update);
            return updateIndividuals;
        }


        /// <summary>
        /// Mark Users in Etl List with Errors
        /// </summary>
        [LogBefore("mark ETL issues")]
        private void MarkEtlIssues(ICollection<EtlIndividualModel> users, int extractId, string errorType)
        {
            // Only rows that already failed are handled. For each, the account is found by
            // AccountId when one is set, and otherwise through the link for the row's InternalId.
            foreach (var user in users.Where(x => x.Status == EtlStatus.Error))
            {
                // Administrators are skipped; for any other account, EtlIssue is set to true if it
                // is not already.
                try
                {
                    // get account
                    var account = user.AccountId != null
                        ? Db.Set<CORAccount>().FirstOrDefault(x => x.Id == user.AccountId.Value)
                        : Db.Set<EXTUserToAccount>().Include(x => x.Account).FirstOrDefault(x => x.InternalId == user.InternalId).Account;
                    // skip if admin
                    if (account.RoleId == (int)Role.Administrator)
                        continue;
                    // update EtlError
                    if (!account.EtlIssue)
                        account.EtlIssue = true;
                }
                catch (Exception e)
                {
                    // Logging has its own try, so a logging failure cannot escape the loop, and
                    // the row stays marked Error either way.
                    try
                    {
                        LogInternalError(e, user, extractId, errorType);
                        Log.Error(e, "");
                    }
                    catch { }
                    // set status to error to keep record
                    user.Status = EtlStatus.Error;
                }
                try
                {
                    // Each row is saved on its own, so flags for earlier rows persist even if a
                    // later save fails. A failed save is logged like a lookup failure and the loop
                    // moves on.
                    Db.SaveChanges();
                }
                catch (Exception e)
                {
                    try
                    {
                        LogInternalError(e, user, extractId, errorType);
                        Log.Error(e, "");
                    }
                    catch { }
                    // set status to error to keep record
                    user.Status = EtlStatus.Error;
                    continue;
                }
            }
        }
    }
}
