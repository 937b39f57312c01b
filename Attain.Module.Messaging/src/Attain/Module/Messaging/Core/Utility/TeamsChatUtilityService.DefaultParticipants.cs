/*
 * Builds the proposed participants for a new chat on an ACH record. It collects the individuals
 * who hold the owner role on that ACH or on any ACH directly linked to it, the individuals linked
 * to those owners through the manager role, and the current user. It then resolves each
 * individual's account and account identity, looks all identities up in one batch through the API
 * helper, and joins everything into one model per individual. Each model carries a display name,
 * the Graph user data when the lookup found it, and a text describing the individual's roles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain.Contract.Enums;
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract.Configuration;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Messaging.Core.Utility
{
    public partial class TeamsChatUtilityService : MessagingCoreUtilityService, ITeamsChatUtilityService
    {
        /// <summary>
        /// Models come out in the order of allIndIds: owners first, then managers, then the current
        /// user, with each individual once.
        /// </summary>
        public async Task<List<TeamsChatParticipantModel>> BuildDefaultParticipantsAsync(int achId)
        {
            /**
             * logic contains 3 things
             * 1. ACH Participants
             * 2. Individual Participants
             * 3. Current User
             * 
             * collapse ACH Participants to Individual Identities
             * take distinct list of all three combined
             * describe the role of each participant
             * */
            #region start

            var userAccount = AccountContext.Current;

            // When no role has the mask, FirstOrDefaultAsync yields 0, and the role filters below
            // then compare against 0.
            int ownerRoleId = await Db.Set<SECRole>().Where(r => r.Mask == Role.Owner).Select(r => r.Id).FirstOrDefaultAsync();
            int managerRoleId = await Db.Set<SECRole>().Where(r => r.Mask == Role.Manager).Select(r => r.Id).FirstOrDefaultAsync();

            // Only direct links count, in both directions: for a row where achId is the parent the
            // child is taken, otherwise the parent. With rows (5→7) and (3→5) and achId 5 this
            // gives [7, 3].
            List<int> achIdsDescending = await Db.Set<CORAchToAch>().Where(x => (x.ParentId == achId || x.ChildId == achId)).Select(x => x.ParentId == achId ? x.ChildId : x.ParentId).ToListAsync();
            // The ACH itself is added and duplicates dropped, so [7, 3] becomes [7, 3, 5].
            List<int> achIdsAll = achIdsDescending.Append(achId).Distinct().ToList();

            var achTitles = await Db.Set<CORAch>().Where(a => achIdsAll.Contains(a.Id)).Select(a => new { a.Id, a.Title }).ToListAsync();

            // The AchId is kept with each owner so that the description can later name the ACHs it
            // owns.
            var ownerInds = await Db.Set<CORAchToInd>().Include(o => o.Role).Where(o => achIdsAll.Contains(o.AchId) && o.RoleId == ownerRoleId).Select(o => new { o.AchId, o.IndId }).ToListAsync();
            List<int> ownerIndIds = ownerInds.Select(o => o.IndId).Distinct().ToList();

            // These are links where an owner is the child under the manager role; the parent of
            // each such link is the manager.
            var achToInds = await Db.Set<CORIndToInd>().Include(m => m.Role).Where(m => ownerIndIds.Contains(m.ChildId) && m.RoleId == managerRoleId).Select(m => new { m.ParentId, m.ChildId }).ToListAsync();
            List<int> indIdsMembers = achToInds.Select(m => m.ParentId).Distinct().ToList();

            // Distinct keeps the first occurrence, and the current user is added only when its
            // IndividualId is positive. Owners [10, 11], managers [11, 20] and current user 10
            // give [10, 11, 20].
            List<int> allIndIds = ownerIndIds.Concat(indIdsMembers).Concat(userAccount.IndividualId > 0 ? [userAccount.IndividualId] : []).Distinct().ToList();

            // An individual may have several accounts; the loop below uses the first one found for
            // it.
            var accInds = await Db.Set<CORAccount>().Where(a => a.IndId != null && allIndIds.Contains(a.IndId.Value)).Select(a => new { a.Id, a.IndId, a.Login }).ToListAsync();
            List<int> accIds = accInds.Select(a => a.Id).ToList();
            // Only one identity is kept per account, even when an account has several.
            Dictionary<int, string> identities = await Db.Set<AccountIdentity>().Where(ai => accIds.Contains(ai.AccountId)).GroupBy(ai => ai.AccountId).Select(g => g.First()).ToDictionaryAsync(g => g.AccountId, g => g.Identity);
            var inds = await Db.Set<CORInd>().Where(i => allIndIds.Contains(i.Id)).Select(i => new { i.Id, Title = i.GetIndTitle() }).ToListAsync();

            // The value is null for an account without an identity.
            Dictionary<int, string> userTasks = accInds.ToDictionary(a => a.Id, a => identities.GetValueOrDefault(a.Id));
            object? batchResult;
            // If the batch lookup throws, the error is dropped and the participants are built
            // without Graph data.
            try
            {
                batchResult = await _teamsChatApiHelper.GetUsersAsync(userTasks);
            }
            catch
            {
                batchResult = null;
            }
            var aadById = new Dictionary<string, (string Id, string DisplayName, string Upn)>();

            // Only a JArray result is read; any other result leaves aadById empty.
            if (batchResult is JArray arr)
            {
                foreach (var jo in arr.OfType<JObject>())
                {
                    string id = jo.Value<string>("id");
                    string dn = jo.Value<string>("displayName") ?? string.Empty;
                    string upn = jo.Value<string>("userPrincipalName") ?? string.Empty;
                    // Users are keyed by their lowercased user principal name. Entries without one
                    // are skipped, and a later entry with the same name replaces an earlier one.
                    if(!String.IsNullOrEmpty(upn))
                        aadById[upn.ToLower()] = (id ?? string.Empty, dn, upn);
                }
            }

            List<TeamsChatParticipantModel> models = new List<TeamsChatParticipantModel>();
            foreach (int indId in allIndIds)
            {
                var account = accInds.FirstOrDefault(a => a.IndId == indId);

                // The account identity is lowercased so that it can match the user principal name
                // key built above.
                string identity = account != null ? userTasks.GetValueOrDefault(account.Id)?.ToLower() : null;
                (string Id, string DisplayName, string Upn)? aad = identity != null && aadById.ContainsKey(identity) ? aadById[identity] : null;
                // The name comes from the individual's title first, then the Graph display name,
                // then the login, and is empty otherwise.
                string displayName = inds.FirstOrDefault(i => i.Id == indId)?.Title ?? (aad?.DisplayName ?? account?.Login ?? string.Empty);

                // These are the titles of the ACHs that this individual owns; an ACH without a
                // loaded title yields null.
                List<string> forOwner = ownerInds.Where(o => o.IndId == indId).Select(o => achTitles.FirstOrDefault(t => t.Id == o.AchId)?.Title).Distinct().ToList();
                List<string> forManager = achToInds.Where(m => m.ParentId == indId).Select(m => inds.FirstOrDefault(i => i.Id == m.ChildId)?.Title).Distinct().ToList();

                List<string> descriptions = new List<string>();
                // Manager of A and owner of X together read as "Manager of A, Owner of X".
                if (forManager.Count > 0) descriptions.Add("Manager of " + String.Join(", ", forManager));
                if (forOwner.Count > 0) descriptions.Add("Owner of " + String.Join(", ", forOwner));
                // "Chat Creator" is used only when the individual has no role here and its account
                // belongs to the current user. Without an account, account?.IndId is null and
                // never matches.
                if (descriptions.Count == 0 && account?.IndId == userAccount.IndividualId) descriptions.Add("Chat Creator");
                // An individual with no role and not the current user reads "Can participate".
                string description = descriptions.Count == 0 ? "Can participate" : String.Join(", ", descriptions);

                // AccountId is null when no account was found. ReportIds lists the owners this
                // individual manages.
                models.Add(new TeamsChatParticipantModel
                {
                    AccountId = account?.Id,
                    UserId = aad?.Id ?? String.Empty,
                    DisplayName = displayName,
                    TenantId = String.Empty,
                    Data = aad != null ? new JObject {["id"] = aad.Value.Id, ["displayName"] = aad.Value.DisplayName, ["userPrincipalName"] = aad.Value.Upn}.ToString() : String.Empty,
                    Description = description,
                    Deleted = false,
                    ReportIds = achToInds.Where(m => m.ParentId == indId).Select(m => m.ChildId).Distinct().ToArray()
                });

            }
            #endregion
            return models;
        }
    }
}
