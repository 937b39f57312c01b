/*
 * Builds security views over achievements (CORAch) and individuals (CORInd) for the partial
 * SecurityUtilityService, reading through the service's Db context. GetAchFilters runs three raw
 * SQL scripts and a priority filtering pipeline, timing each step into a local dictionary, and
 * returns a filters model holding the owner list. GetSecuritySettingsAsync branches on a type
 * string. For an individual, it collects achievements reachable through links and peer relations
 * and passes them to _FilterAchievements, which turns them into display models with assistant ids.
 * For an achievement link, it gathers peer ids and assistants. The remaining methods search
 * achievement links, list user options and compute an achievement's effective status.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Core.Events;
using Attain.Core.Security;
using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Google.Apis.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using static Attain.Core.Security.SecurityScripts;

namespace Attain.Core.Utility;

[ServiceExport(typeof(ISecurityUtilityService), typeof(IUtilityService))]
public partial class SecurityUtilityService : UtilityService, ISecurityUtilityService
{
    /// <summary>
    /// Only filters.Owners is assigned on the returned model; the other query results and the
    /// timing dictionary stay local to this call, and the first query's row feeds the priority
    /// pipeline below.
    /// </summary>
    public FiltersModel GetAchFilters(FilterModel filter)
    {
        FiltersModel filters = new FiltersModel();
        Dictionary<string, string> timer = new Dictionary<string, string>();
        string watchFull = "Full";
        Stopwatch fullTime = new Stopwatch();
        fullTime.Start();

        // Stops the stopwatch, records its elapsed time and resets it so the caller can Start it
        // again from zero. The format shows seconds, hundredths and the microsecond component: an
        // elapsed 1.2345678 s gives Seconds 1, Milliseconds 234 → 23 and Microseconds 567, so
        // "01:23:567".
        void Tick(Stopwatch stopwatch, string key, string? parentKey = null)
        {
            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;
            string elapsedTime = String.Format("{0:00}:{1:00}:{2:000}", ts.Seconds, ts.Milliseconds / 10, ts.Microseconds);
            if (parentKey == null)
            {
                // Without a parent, the key goes straight in; Add throws ArgumentException if the
                // same key is recorded twice.
                timer.Add(key, elapsedTime);
            }
            else
            {
                // With a parent, the first call opens an HTML table under that key whose header
                // names this first step, and every call, including the first, appends a row of
                // time and step label; the "Full" entry collects its rows this way.
                if (!timer.ContainsKey(parentKey))
                {
                    timer[parentKey] = $"<table style=\"text-align:right; width 100%;\"><tr><td colspan=\"2\">{key}:</td></tr>";
                }
                timer[parentKey] += $"<tr><td width=\"55\">{elapsedTime}</td><td>{key}</td></tr>";
            }

            // Reset leaves the stopwatch stopped at zero, so each caller must start it explicitly
            // before timing another step.
            stopwatch.Reset();
        }

        #region Secondary Queries
        Stopwatch sqlBasicTime = new Stopwatch();
        sqlBasicTime.Start();
        // Both values are pasted into the script text in place of their @ placeholders after
        // comments are stripped, so the SQL sent to the database contains them as literals.
        int expectedStatusId = (int)AchStatuses.Expected;
        string approvalHierarchy = PortalHierarchyValue.AchApprovals;
        string baseQuery1 = ReadSqlScript(AchList.Secondary.BasicBase);
        string script1 = StringExtensions.StripSqlComments(ReadSqlScript(AchList.Secondary.Basic))
            .Replace("@expectedStatusId", expectedStatusId.ToString()).Replace("@approvalHierarchy", approvalHierarchy);
        // The base script and the stripped body are joined with a single space into one statement.
        var queryData1 = String.Concat(baseQuery1," ", script1);
        // First throws InvalidOperationException if the combined script yields no row; a single
        // aggregate row is read from it.
        var secondaries = Db.Database.SqlQueryRaw<SqlAchSecondariesDto>(queryData1).AsEnumerable().First();
        Tick(sqlBasicTime, "[0.1] SqlQueryRaw, Basic", watchFull);
        var sqlTypesPriorityTime = new Stopwatch();
        sqlTypesPriorityTime.Start();
        var baseQuery2 = ReadSqlScript(AchList.Secondary.TypesPrioritiesBase);
        // The type and priority conditions are SQL fragments built from the filter by
        // TypesCondition and PrioritiesCondition and substituted for their placeholders.
        var script2 = StringExtensions.StripSqlComments(ReadSqlScript(AchList.Secondary.TypesPriorities))
            .Replace("@typesCondition", TypesCondition(filter)).Replace("@prioritiesCondition", PrioritiesCondition(filter));
        var queryData2 = String.Concat(baseQuery2, " ", script2);
        var prioritiesAndTypes = Db.Database.SqlQueryRaw<SqlAchSecondaryTypesDto>(queryData2).AsEnumerable().First();
        Tick(sqlTypesPriorityTime, "[0.2] SqlQueryRaw, Types+Priorities", watchFull);

        var sqlOwnersTime = new Stopwatch();
        sqlOwnersTime.Start();
        var baseQuery3 = ReadSqlScript(AchList.Secondary.OwnersBase);
        var script3 = StringExtensions.StripSqlComments(ReadSqlScript(AchList.Secondary.Owners));
        var queryData3 = String.Concat(baseQuery3, " ", script3);

        filters.Owners = Db.Database.SqlQueryRaw<IndBasicModel>(queryData3).AsEnumerable().ToArray();
        // An owner row with Id 0 gets the display title "(no owner)"; other rows keep the title
        // the query returned.
        filters.Owners.Where(x => x.Id == 0).ToList().ForEach(x => { x.Title = "(no owner)"; });

        Tick(sqlOwnersTime, "[0.3] SqlQueryRaw, Owners", watchFull);
        #endregion

        #region Project Priorities
        {
            var prioritiesStopwatch = new Stopwatch();
            prioritiesStopwatch.Start();

            // STEP 1 of 3: Creating a filtered list of filter priorities and their relevant achievement (ach2ind) project ids.
            // initializing lists to preserve object reference
            var filteredPrioritiesAndProjects = new List<SecurityFilterPriorityDto>();
            // PrioritiesAndProjects may be null on the query row, in which case the list stays
            // empty and the later steps run on an empty list.
            if (secondaries.PrioritiesAndProjects != null)
            {
                filteredPrioritiesAndProjects.AddRange(secondaries.PrioritiesAndProjects.FilterAchievementsByPriorities(filter));
            }
            // The label embeds the count, e.g. "[1.0] filteredPrioritiesAndProjects=3". Tick
            // resets the stopwatch, so it is started again to time the remaining steps under label
            // [2.1].
            Tick(prioritiesStopwatch, "[1.0] " + $"filteredPrioritiesAndProjects={filteredPrioritiesAndProjects.Count}", watchFull);
            prioritiesStopwatch.Start();
            
            // STEP 2 of 3: Populating achievement priorities.
            List<SecurityFilterPriorityDto>? stepTwoPriorities = filteredPrioritiesAndProjects;
            var descendantStopwatch = new Stopwatch();
            descendantStopwatch.Start();

            // STEP 3 of 3: Creating a filtered list of filter priorities and their satisfying projects at defined peer levels.
            List<SecurityFilterPriorityDto>? achievementPriorities = stepTwoPriorities.FilterAchievementsBySatisfyingPeerLevels(filter, new List<int>() { -1, 0, 1 });
            Tick(descendantStopwatch, "[2.0] " + $"FilterAchievementsBySatisfyingPeerLevels={achievementPriorities.Count}", watchFull);
            // This timing has no parent key, so it is stored as its own dictionary entry rather
            // than as a row in the "Full" table; it spans from the restart after [1.0] to here.
            Tick(prioritiesStopwatch, "[2.1] " + $"FilterDescendants={achievementPriorities.Count}");
            #endregion
        }
        fullTime.Stop();
        return filters;
    }

    public bool FilterAchievementsByProject(int achId, int priorityId, IEnumerable<CORAchToInd> ach2inds, IEnumerable<CORIndToInd> inheritedPeers)
    {
        return ach2inds.Any(x => x.AchId == achId && x.TargetSatisfactionId == priorityId);
    }

    /// <summary>
    /// type is compared case-insensitively through ToLower. With "cor-ind", id is treated as an
    /// individual id; with "cor-ach", id is cast to a Link value; any other string throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public async Task<SecuritySettingsModel> GetSecuritySettingsAsync(int id, string type)
    {
        SecuritySettingsModel settings = new SecuritySettingsModel();

        // Link types that count as contributing to an achievement; in step 1A, only ach2ind rows
        // with one of these types connect the individual to an achievement.
        int[] contributorLinkTypes = new[]
                    {
                        (int)Link.Contribute,
                        (int)Link.Own,
                        (int)Link.ConsultToAchievement,
                        (int)Link.ContributeToAchievement,
                        (int)Link.ReconToAchievement,
                        (int)Link.OwnToAchievement,
                        (int)Link.Organization
                    };

        if (type.ToLower() == "cor-ind")
        {
            settings.IndId = id;
            // Candidate achievement ids come from GetRelatedAchCandidateAsync; only active
            // achievements among them are kept here and in the query below.
            var relatedAchCandidateIds = (await GetRelatedAchCandidateAsync(id)).ach1Ids.ToList();
            var relatedAchCandidates = await Db.CORAch
                .Where(x => relatedAchCandidateIds.Contains(x.Id) && x.Active).ToListAsync();

            // 1A. achievements linked to the individual
            var relatedAchTrios = await Db
                .CORAch
                .Where(x => relatedAchCandidateIds.Contains(x.Id) && x.Active)
                .Join(Db.CORAchToInd, ach => ach.Id, ach2ind => ach2ind.AchId, (ach, ach2ind) => new { ach, ach2ind })
                .Where(x => x.ach2ind.IndId == id && contributorLinkTypes.Contains(x.ach2ind.LinkTypeId))
                .GroupJoin(Db.CORIndToIndInheritance, x => x.ach.ParentId, i2i => i2i.Ind1Id, (outer, i2is) => new { outer, i2is })
                .SelectMany(x => x.i2is.DefaultIfEmpty(), (outer, i2i) => new { outer, i2i })
                .ToListAsync();

            // Runs in memory over the 1A rows. Each row is paired with the individual's peer rows
            // whose direction is Decendant or Both, then left-joined to inheritance rows for the
            // peer. A pair is kept if either the parent's inheritance row from 1A or the peer's
            // inheritance row exists and the achievement's accrued rights are Read or Write; the
            // result is distinct (achievement, peer row) tuples.
            var relatedAchGroup1 = relatedAchTrios
                .Join(Db.CORIndToInd.Where(x => x.Direction == Direction.Decendant || x.Direction == Direction.Both), x => x.outer.outer.ach2ind.IndId, i2i => i2i.Ind1Id, (outer, i2i) => new { outer, i2i })
                .GroupJoin(Db.CORIndToIndInheritance, x => x.i2i!.PeerId, i2i => i2i.Ind1Id, (outer, i2is) => new { outer, i2is })
                .SelectMany(x => x.i2is.DefaultIfEmpty(), (outer, i2i) => new { outer, i2i })
                .Where(x => (x.outer.outer.outer.i2i != null || x.i2i != null) && (x.outer.outer.outer.outer.outer.ach.AccruedRights == Rights.Read || x.outer.outer.outer.outer.outer.ach.AccruedRights == Rights.Write))
                .Select(x => (x.outer.outer.outer.outer.outer.ach, (CORIndToInd?)x.outer.outer.i2i))
                .Distinct().ToList();

            // 1B. achievements related to the individual via an achievement-to-achievement link
            var linkedAchIds = relatedAchTrios.Select(x => x.outer.ach.Id).Distinct().ToList();
            // Each active candidate is repeated once per ach-to-ach row that names it as Ach2Id
            // and has a 1A achievement on either side, so one achievement can appear several
            // times.
            var relatedAchGroup2 = relatedAchCandidates
                .Join(Db.CORAchToAch.Where(x => linkedAchIds.Contains(x.Ach2Id) || linkedAchIds.Contains(x.Ach1Id)), ach => ach.Id, ach2ind => ach2ind.Ach2Id, (ach, ach2ind) => ach)
                .ToList();


            // Group 1 and group 2 achievements become display models; only their Ind parts are
            // kept, and Distinct removes duplicates using IndBasicModel's default equality.
            var indBasicModels = (await SecurityUtilityService._FilterAchievements(this, relatedAchGroup1, relatedAchGroup2))
                .Select(secin => secin.Ind).Distinct();
            settings.AchItems = indBasicModels.ToList();
        }
        else if (type.ToLower() == "cor-ach")
        {
            List<int> achIds = new List<int>();
            //user ids
            switch ((Link)id)
            {
                // OwnProperty selects every achievement of the Property type, regardless of who is
                // linked to it.
                case Link.OwnProperty:
                    achIds = await Db.CORAch.Where(x => x.AchTypeId == (int)AchTypes.Property).Select(x => x.Id).ToListAsync();
                    break;
                // For these four link values, achievements are matched on
                // Ind2000sAssistantAssignedId equal to id itself, which is the numeric value of
                // the link passed in.
                case Link.ConsultToAchievement:
                case Link.ContributeToAchievement:
                case Link.OwnToAchievement:
                case Link.ReconToAchievement:
                    achIds = await Db.CORAch.Where(x => x.Ind2000sAssistantAssignedId == id).Select(x => x.Id).ToListAsync();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(id));
            }

            // Each CORIndToInd row is left-joined to an inheritance row matching all four key
            // fields and to an invitation with the same individual, peer and direction. It is then
            // inner-joined to an ach2ind row whose IndId is the peer and whose AchId is the row's
            // Ind1Id, so rows without such a link drop out.
            var _achPeersGROUP = (from peer in Db.CORIndToInd
                                        join inheritance in Db.CORIndToIndInheritance on new { peer.Ind1Id, peer.PeerId, peer.Direction, peer.Degree } equals new { Ind1Id = inheritance.Ind1Id, PeerId = inheritance.Ind2Id, inheritance.Direction, Degree = inheritance.Degree }
                                        into Inheritances
                                        from peering in Inheritances.DefaultIfEmpty()
                                        join invite in Db.CORInvitation on new { peer.Ind1Id, peer.PeerId, Direction = peer.Direction } equals new { Ind1Id = invite.IndId, invite.PeerId, Direction = (Direction)invite.Direction }
                                        into Invites
                                        from network in Invites.DefaultIfEmpty()
                                        join ac in Db.CORAchToInd on new { Ind1Id = peer.PeerId, AchId = peer.Ind1Id } equals new { Ind1Id = ac.IndId, ac.AchId }
                                        select new { Peer = peer, Parental = peering, Networks = network, Ac = ac });
            // A row qualifies when its achievement is in achIds and it has an inheritance match,
            // an invitation match, or a Decendant or Both direction; the query executes here.
            var _achPeersGROUP2 = await _achPeersGROUP
                .Where(x => achIds.Contains(x.Ac.AchId) && (x.Parental != null || x.Networks != null || x.Peer.Direction == Direction.Decendant || x.Peer.Direction == Direction.Both)).ToListAsync();

            // Because the join equates Ind1Id with AchId, these distinct ids are the achievement
            // ids from achIds that have a qualifying peer row; the assistant lookups below filter
            // users by them.
            var _achPeers = _achPeersGROUP2.Select(x => x.Peer.Ind1Id).Distinct().ToList();

            settings.IndIds = _achPeers;
            // Primary and secondary assistants are CORUser rows for those ids, split by
            // AssignableType and titled "FirstName LastName" from the linked individual.
            settings.PrimaryAssistants = await Db.CORUser
                .Where(x => _achPeers.Contains(x.IndId) && x.AssignableType == AssignableType.Primary)
                .Select(x => new IndBasicModel { Id = x.IndId, Title = x.Ind.FirstName + " " + x.Ind.LastName })
                .ToListAsync();
            settings.SecondaryAssistants = await Db.CORUser
                .Where(x => _achPeers.Contains(x.IndId) && x.AssignableType == AssignableType.Secondary)
                .Select(x => new IndBasicModel { Id = x.IndId, Title = x.Ind.FirstName + " " + x.Ind.LastName })
                .ToListAsync();
        }
        else
            throw new ArgumentOutOfRangeException(nameof(type));

        // All three lists are sorted by title whichever branch ran; a list the branch did not
        // assign keeps the value SecuritySettingsModel was created with.
        settings.AchItems = settings.AchItems.OrderBy(x => x.Title).ToList();
        settings.PrimaryAssistants = settings.PrimaryAssistants.OrderBy(x => x.Title).ToList();
        settings.SecondaryAssistants = settings.SecondaryAssistants.OrderBy(x => x.Title).ToList();
        return settings;
    }

    /// <summary>
    /// Static helper that reads through the given instance's Db. A null or empty searchFilter
    /// returns every link touching achievementId, narrowed to links that also touch
    /// currentAchievement when one is given. A non-empty filter instead matches the linked
    /// achievement's title or the link type's title, and currentAchievement is not applied.
    /// </summary>
    public async static Task<IList<CORAchToAch>> _SearchAchievementsForAchievementLinksAsync(SecurityUtilityService instance, int achievementId, int? currentAchievement = null,
        string? searchFilter = null)
    {
        IList<CORAchToAch>? achievementLinks = new List<CORAchToAch>();
        if (string.IsNullOrEmpty(searchFilter))
        {
            // Include loads Ach2 with each link, so callers can read the linked achievement
            // without another query.
            var linksQuery = instance.Db.CORAchToAch
                .Include(x => x.Ach2)
                .Where(x => (x.Ach1Id == achievementId || x.Ach2Id == achievementId));
            if (currentAchievement != null)
            {
                linksQuery = linksQuery.Where(x => (x.Ach1Id == currentAchievement || x.Ach2Id == currentAchievement));
            }
            achievementLinks = await linksQuery.ToListAsync();
        }
        else
        {
            achievementLinks = await instance.Db.CORAchToAch
                        .Include(x => x.Ach2)
                        .Where(x => (x.Ach1Id == achievementId || x.Ach2Id == achievementId) &&
                            (x.Ach2.Title.Contains(searchFilter) ||
                            x.LinkType.Title.Contains(searchFilter))
                                 )
                        .ToListAsync();

        }

        return achievementLinks;
    }

    /// <summary>
    /// indId is matched against CORUser.Id first. When no such user exists, it falls back to the
    /// CORInd with that id and returns a single option built from it, or an empty list if that is
    /// missing too.
    /// </summary>
    public async Task<IList<IndBasicModel>> GetUserOptions(int indId)
    {
        IList<CORUser>? listuser = await Db.CORUser.Where(x => x.Id == indId)
            .ToListAsync();
        var user = listuser.FirstOrDefault();
        if (user == null)
        {
            var ind = await Db.CORInd.Where(x => x.Id == indId).FirstOrDefaultAsync();
            if (ind == null)
                return new List<IndBasicModel>();
            return new List<IndBasicModel>() {
                new IndBasicModel { Id = ind.Id, Title = ind.PreferredName, FirstName = ind.FirstName, LastName = ind.LastName }
            };
        }
        else
        {
            // A primary user's options are the users whose IndId or PrimaryId is indId. They are
            // ordered by full name, then with users under this primary first, then by IndId.
            if (user.AssignableType == AssignableType.Primary)
            {
                return await Db.CORUser
                .Where(x => x.IndId == indId || x.PrimaryId == indId)
                .OrderBy(x => x.Ind.FirstName + " " + x.Ind.LastName).ThenBy(x => x.PrimaryId == indId ? 0 : 1).ThenBy(x => x.IndId)
                .Select(x =>
                    new IndBasicModel
                    {
                        Id = x.IndId,
                        Title = x.Ind.PreferredName,
                        FirstName = x.Ind.FirstName,
                        LastName = x.Ind.LastName
                    })
                .ToListAsync();
            }
            else
            {
                // Otherwise, the options are the users whose Id is indId and whose SecondariesIds
                // contains indId; each option's Id is the user Id rather than IndId.
                return await Db.CORUser
                .Where(x => x.SecondariesIds.Contains(indId) && x.Id == indId)
                .OrderBy(x => x.Ind.FirstName + " " + x.Ind.LastName).ThenBy(x => x.PrimaryId == indId ? 0 : 1).ThenBy(x => x.IndId)
                .Select(x =>
                    new IndBasicModel
                    {
                        Id = x.Id,
                        Title = x.Ind.PreferredName,
                        FirstName = x.Ind.FirstName,
                        LastName = x.Ind.LastName
                    })
                .ToListAsync();
            }
        }
    }
    #region Private Methods

    /// <summary>
    /// Converts achievement pairs and plain achievements into models whose Ind part describes the
    /// achievement itself, then overwrites AssistantId from individuals whose full name equals an
    /// item's title. Items from archs2 come first in the result, followed by copies of the archs
    /// items.
    /// </summary>
    private async static Task<IEnumerable<SecurityFilterAchievementModel>> _FilterAchievements(SecurityUtilityService self,
        List<(CORAch, CORIndToInd?)> archs, List<CORAch> archs2)
    {
        List<SecurityFilterAchievementModel> indBasicModelGroup1 = new List<SecurityFilterAchievementModel>();
        List<SecurityFilterAchievementModel> indBasicModelGroup2 = new List<SecurityFilterAchievementModel>();

        foreach (var accessPair in archs)
        {

            // Status is "expected" for the Expected status id and "created" for any other.
            // AssistantId joins the assigned id and the other ids: assigned 12 with others "34,
            // 56" gives "12, 34, 56", and with no other ids it is just "12".
            SecurityFilterAchievementModel indBasicModel = new SecurityFilterAchievementModel()
            {
                AchievementId = accessPair.Item1.Id,
                Status = accessPair.Item1.StatusId == (int)AchStatuses.Expected ? "expected" : "created",
                Ind = new IndBasicModel
                {
                    Title = accessPair.Item1.Title,
                    Id = accessPair.Item1.Id,
                    FirstName = accessPair.Item1.Title,
                    LastName = "",
                    AssistantId = !String.IsNullOrWhiteSpace(accessPair.Item1.Ind2000sAssistantOtherIds)
                        ? accessPair.Item1.Ind2000sAssistantAssignedId.ToString() + ", " + accessPair.Item1.Ind2000sAssistantOtherIds
                        : accessPair.Item1.Ind2000sAssistantAssignedId.ToString()
                }
            };
            // When a peer row came with the achievement, AssistantId is replaced by the peer id
            // plus a trailing space, e.g. peer 7 gives "7 ".
            string? _AssistantIds = (accessPair.Item2 == null ? "" : accessPair.Item2.PeerId.ToString()) + " ";

            if (accessPair.Item2 != null && !string.IsNullOrWhiteSpace(accessPair.Item2.PeerId.ToString()))
            {
                indBasicModel.Ind.AssistantId = _AssistantIds;
            }
            indBasicModelGroup1.Add(indBasicModel);
        }

        // Copies each group 1 model into new instances; the result holds these copies, so the
        // later AssistantId updates change only them.
        List<SecurityFilterAchievementModel> indBasicModelGroup3 =
            indBasicModelGroup1
                .Select(x =>
                        new SecurityFilterAchievementModel
                        {
                            AchievementId = x.AchievementId,
                            Status = x.Status,
                            Ind = new IndBasicModel { Id = x.Ind.Id, Title = x.Ind.Title, AssistantId = x.Ind.AssistantId, FirstName = x.Ind.FirstName, LastName = x.Ind.LastName }
                        })
                .ToList();
        foreach (var thing in archs2)
        {
            SecurityFilterAchievementModel securityFilterAchievementModelToAccess = new SecurityFilterAchievementModel()
            {
                AchievementId = thing.Id,
                Status = thing.StatusId == (int)AchStatuses.Expected ? "expected" : "created",
                Ind = new IndBasicModel { Id = thing.Id, Title = thing.Title, FirstName = thing.Title, LastName = "", AssistantId = !String.IsNullOrWhiteSpace(thing.Ind2000sAssistantOtherIds)
                        ? thing.Ind2000sAssistantAssignedId.ToString() + ", " + thing.Ind2000sAssistantOtherIds
                        : thing.Ind2000sAssistantAssignedId.ToString() }
            };
            indBasicModelGroup2.Add(securityFilterAchievementModelToAccess);
        }

        List<SecurityFilterAchievementModel> combinedItems = indBasicModelGroup2.Concat(indBasicModelGroup3).ToList();
        var secinsFound = combinedItems.Select(x => x.Ind.Title);
        // Looks up individuals whose "FirstName LastName" equals any item title; the lazily built
        // title sequence is read when this query is translated and run.
        var indIds = await self.Db.CORInd.Where(x => secinsFound.Contains(x.FirstName + " " + x.LastName))
            .Select(x => x.Id).ToListAsync();
        var indsQuery = self.Db.CORInd.Where(x => indIds.Contains(x.Id));
        // Individuals are split by whether they have other assistant ids. Each yields a name and
        // an id string built like the ones above, e.g. "12" or "12, 34, 56".
        var indAssitantBulkQuery = indsQuery.Where(x => !string.IsNullOrWhiteSpace(x.Ind2000sAssistantOtherIds));
        var indAssitantQuery = indsQuery.Where(x => string.IsNullOrWhiteSpace(x.Ind2000sAssistantOtherIds));
        var defaultAssistantIds = await indAssitantQuery
            .Select(x => new { name = x.FirstName + " " + x.LastName, idStr = x.Ind2000sAssistantAssignedId.ToString() }).ToListAsync();
        var manyAssistantIds = await indAssitantBulkQuery
            .Select(x => new { name = x.FirstName + " " + x.LastName, idStr = x.Ind2000sAssistantAssignedId.ToString() + ", " + x.Ind2000sAssistantOtherIds }).ToListAsync();
        var assistantIdsBulk = defaultAssistantIds.Concat(manyAssistantIds).ToList();
        // For each item, the first individual whose name matches the title overwrites AssistantId,
        // including any peer id set earlier; those without other ids are checked first. Items with
        // no matching name keep their value.
        combinedItems.ForEach(x =>
        {
            foreach (var assistant in assistantIdsBulk)
            {
                if (assistant.name == x.Ind.Title)
                {
                    x.Ind.AssistantId = assistant.idStr;
                    break;
                }
            }
        });

        return combinedItems;
    }

    /// <summary>
    /// Reads the first ach2ind link of type Contribute, Own or Organization for the achievement,
    /// with its ConsultIndicatorLevel loaded. If that level has IsList3 set, Expected, Incomplete,
    /// Declined and Disabled are reported as Complete; for example, Declined with an IsList3 level
    /// gives Complete. With no link, no level or another status, the achievement's own status id is
    /// returned.
    /// </summary>
    public async static Task<SecurityAchItemResult?> _GetItemStatusAsync(IApplicationDbContext dbContext, CORAch ach)
    {
        int statusId = ach.StatusId;

        var result = await dbContext.CORAchToInd
            .Include(x => x.ConsultIndicatorLevel)
            .Where(x => x.AchId == ach.Id
                && (x.LinkTypeId == (int)Link.Contribute
                        || x.LinkTypeId == (int)Link.Own
                        || x.LinkTypeId == (int)Link.Organization
                   )
            ).FirstOrDefaultAsync();

        if (result != null && result.ConsultIndicatorLevel?.IsList3 == true)
        {
            AchStatuses[] statuses =
            {
                AchStatuses.Expected,
                AchStatuses.Incomplete,
                AchStatuses.Declined,
                AchStatuses.Disabled
            };

            if (statuses.Select(x => (int)x).Contains(statusId))
                statusId = (int)AchStatuses.Complete;
        }
        return new SecurityAchItemResult { AchId = ach.Id, StatusId = statusId };
    }
    #endregion
}
