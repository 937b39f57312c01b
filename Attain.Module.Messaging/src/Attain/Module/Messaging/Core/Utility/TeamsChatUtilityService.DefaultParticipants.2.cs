/*
 * Builds the participant list for a team chat about one record. It collects the record and every
 * record linked to it, the owners of those records, the managers of those owners and the current
 * user. It then pairs each person's account login with a directory user fetched through
 * `_teamsChatApiHelper`. The result has one model per distinct individual, with a display name and
 * a role description. All lookups share `Db`, and `AccountContext.Current` supplies the current
 * user.
 */
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract.Configuration;
using Attain.Messaging.Core;
using Attain.Storage.Entities;
using Attain.Storage.Helper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Messaging.Core.Utility;

[ServiceExport(typeof(ITeamsChatUtilityService), typeof(IMessagingCoreUtilityService)), ServiceFilter]
public partial class TeamsChatUtilityService : MessagingCoreUtilityService, ITeamsChatUtilityService
{
    public async Task<List<TeamsChatParticipantModel>> GetTeamsChatParticipantModel(int achId)
    {
        // `FirstOrDefaultAsync` yields 0 when no role has this mask, so the later filters then
        // match only links whose role id is 0.
        int ownerRoleId = await Db.Set<SECRole>().Where(r => r.Mask == RoleMask.Owner).Select(r => r.Id).FirstOrDefaultAsync();
        int managerRoleId = await Db.Set<SECRole>().Where(r => r.Mask == RoleMask.Manager).Select(r => r.Id).FirstOrDefaultAsync();

        // Links are followed in both directions and the opposite end is taken. The record itself
        // is appended so it counts even with no links. For example, links 5→9 and 3→5 with `achId`
        // 5 give [9, 3, 5].
        List<int> achIdsAll = (await Db.Set<CORAchToAch>().Where(x => x.ParentId == achId || x.ChildId == achId).Select(x => x.ParentId == achId ? x.ChildId : x.ParentId).ToListAsync()).Append(achId).Distinct().ToList();

        var achTitles = await Db.Set<CORAch>()
            .Where(a => achIdsAll.Contains(a.Id))
            .Select(a => new { a.Id, a.Title })
            .ToListAsync();

        var ownerInds = await Db.Set<CORAchToInd>()
            .Include(o => o.Role)
            .Where(o => achIdsAll.Contains(o.AchId) && o.RoleId == ownerRoleId)
            .Select(o => new { o.AchId, o.IndId })
            .ToListAsync();
        // An individual who owns several of the records appears once here, but each ownership
        // stays in `ownerInds` for the role text.
        var ownerIndIds = ownerInds.Select(o => o.IndId).Distinct().ToList();

        var managerLinks = await Db.Set<CORIndToInd>()
            .Include(m => m.Role)
            .Where(m => ownerIndIds.Contains(m.ChildId) && m.RoleId == managerRoleId)
            .Select(m => new { m.ParentId, m.ChildId })
            .ToListAsync();
        // Only direct managers of owners are collected; managers of managers are not followed.
        var managerIndIds = managerLinks.Select(m => m.ParentId).Distinct().ToList();

        // Order is owners, then managers, then the current user, and participants are emitted in
        // this order. `Distinct` keeps the first occurrence. An `IndividualId` of 0 or less is
        // left out.
        var allIndIds = ownerIndIds.Concat(managerIndIds).Concat(AccountContext.Current.IndividualId > 0 ? new[] { AccountContext.Current.IndividualId } : Array.Empty<int>()).Distinct().ToList();

        var accs = await Db.Set<CORAccount>()
            .Where(a => a.IndId != null && allIndIds.Contains(a.IndId!.Value))
            .Select(a => new { a.Id, a.IndId, a.Login })
            .ToListAsync();
        var accIds = accs.Select(a => a.Id).ToList();
        var identities = await Db.Set<AccountIdentity>()
            .Where(ai => accIds.Contains(ai.AccountId))
            .GroupBy(ai => ai.AccountId)
            .Select(g => g.First())
            .ToDictionaryAsync(ai => ai.AccountId, ai => ai.Identity);

        var inds = await Db.Set<CORInd>()
            .Where(i => allIndIds.Contains(i.Id))
            .Select(i => new { i.Id, Title = i.GetIndTitle() })
            .ToListAsync();

        Dictionary<int, string> accountEmails = accs
            .ToDictionary(a => a.Id, a => a.Login);

        object? users;
        // Any failure of the directory lookup is swallowed, so participants are still built, just
        // without directory data.
        try
        {
            users = await _teamsChatApiHelper.GetUsersAsync(accountEmails);
        }
        catch
        {
            users = null;
        }
        // A result that is not a `JArray`, including null, is treated as an empty list.
        var teamMembers = users as JArray ?? new JArray();
        Dictionary<string, (string Id, string DisplayName, string Email)> entraByEmail = new Dictionary<string, (string Id, string DisplayName, string Email)>();
        foreach (JObject u in teamMembers.OfType<JObject>())
        {
            string id = u.Value<string>("id") ?? string.Empty;
            string displayName = u.Value<string>("displayName") ?? string.Empty;
            string email = u.Value<string>("userPrincipalName") ?? string.Empty;
            // Keys are lower-cased principal names, and a later user with the same lower-cased
            // name overwrites an earlier one.
            if (!string.IsNullOrEmpty(email))
                entraByEmail[email.ToLower()] = (id, displayName, email);
        }

        List<TeamsChatParticipantModel> participants = new List<TeamsChatParticipantModel>();

        foreach (int indId in allIndIds)
        {
            // If an individual has several accounts, only the first one found is used.
            var acc = accs.FirstOrDefault(a => a.IndId == indId);
            string? email = acc != null
                ? accountEmails.GetValueOrDefault(acc.Id)?.ToLower()
                : null;
            var entra = email != null && entraByEmail.ContainsKey(email) ? ((string Id, string DisplayName, string Email)?)entraByEmail[email] : null;

            // Name precedence is the individual's title, then the directory display name, then the
            // login, then empty.
            string displayName = inds.FirstOrDefault(i => i.Id == indId)?.Title 
                ?? entra?.DisplayName 
                ?? acc?.Login ?? string.Empty;

            var ownerAchTitles = ownerInds.Where(o => o.IndId == indId)
                .Select(o => achTitles.FirstOrDefault(t => t.Id == o.AchId)?.Title)
                .Distinct()
                .ToList()!;

            var managerOfIndIds = managerLinks.Where(m => m.ParentId == indId).Select(m => m.ChildId).ToList();
            var managerOfInds = managerOfIndIds.Select(cid => inds.FirstOrDefault(i => i.Id == cid)?.Title).Distinct().ToList()!;

            List<string> roles = new List<string>();
            if (managerOfInds.Count > 0)
                roles.Add($"Manager of {string.Join(", ", managerOfInds)}");
            if (ownerAchTitles.Count > 0)
                roles.Add($"Owner of {string.Join(", ", ownerAchTitles)}");
            // "Chat Creator" is used only when the current user has no owner or manager role and
            // has an account; with `acc` null the comparison is false.
            if (roles.Count == 0 && acc?.IndId == AccountContext.Current.IndividualId)
                roles.Add("Chat Creator");

            participants.Add(new TeamsChatParticipantModel
            {
                AccountId = acc?.Id,
                UserId = entra?.Id ?? string.Empty,
                TenantId = string.Empty,
                DisplayName = displayName,
                Description = roles.Count > 0 ? string.Join(", ", roles) : "Can participate",
                Data = entra != null ? new JObject { ["id"] = entra?.Id, ["displayName"] = entra?.DisplayName, ["userPrincipalName"] = entra?.Email }.ToString() : string.Empty,
                Deleted = false,
                ReportIds = managerLinks.Where(m => m.ParentId == indId).Select(m => m.ChildId).Distinct().ToArray(),
            });
        }

        return participants;
    }
}
