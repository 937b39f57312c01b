/*
 * Computes permission flags for the current account on an achievement-related item or an
 * individual. GetSecuritySettingsAsync is the entry point: administrators get every flag without
 * any query, everyone else goes through GetSecuritySettingsInternalAsync, and the whole call is
 * timed and traced. The two internal methods, one synchronous and one asynchronous, apply the same
 * rules. They resolve the item to achievement ids and load those achievements' individual links
 * with the current individual's inheritance rows. They then grant flags from owner links, degree-1
 * relationships, HasAccessToAchievement and contributor links; individual items are handled by a
 * feature check and an inheritance lookup.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;

namespace Attain.Core.Utility;

/// <summary>
/// Utility functions for handling ACHIEVE security
/// </summary>
public partial class SecurityUtilityService : UtilityService, ISecurityUtilityService
{
    /// <summary>
    /// Gets the security settings for the given item asynchronously
    /// </summary>
    /// <param name="id">The primary key of the item</param>
    /// <param name="type">The type of item. Allowed values - ach, note and ind.</param>
    /// <returns>Security settings</returns>
    public async Task<SecuritySettingsModel> GetSecuritySettingsAsync(int id, string type)
    {
        // Logged before the role check, so admin and non-admin requests both leave a trace; a null
        // type is logged as an empty string.
        Log.Info($"Requested to get security settings for item Id={id}, Type={type ?? ""}.");
        // The stopwatch spans both branches, and its elapsed time goes to Log.TraceApi with this
        // class and method name.
        Stopwatch sw = new Stopwatch();
        sw.Start();

        SecuritySettingsModel ret = new();

        // Administrators are recognised by RoleId alone and skip every database lookup; this
        // branch is the only place IsAdmin and CanLinkThisAchUpToOtherAch are ever set.
        if (AccountContext.Current.RoleId == (int)RoleType.Administrator)
        {
            ret.CanViewAchievement = true;
            ret.IsAdmin = true;
            ret.CanAddNotes = true;
            ret.CanEditAchievement = true;
            ret.CanEditIndividual = true;
            ret.CanEditSecurity = true;
            ret.CanLinkAchToAch = true;
            ret.CanLinkThisAchUpToOtherAch = true;
            ret.CanLinkOtherAchUpToThisAch = true;
            ret.CanSeeIndAttachments = true;
        }
        else
        {
            // Non-admins get a model built by the async internal method, which replaces the empty
            // one created above.
            ret = await GetSecuritySettingsInternalAsync(id, type);
        }

        sw.Stop();
        Log.TraceApi(Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed);

        return ret;
    }

    /// <summary>
    /// Internal synchronous method to get the security settings for the given item
    /// </summary>
    /// <param name="id">The primary key of the item</param>
    /// <param name="type">The type of item. Allowed values - ach, note and ind.</param>
    /// <returns>Security settings</returns>
    private SecuritySettingsModel GetSecuritySettingsInternal(int id, string type)
    {
        // Synchronous twin of GetSecuritySettingsInternalAsync with the same rules and queries, so
        // a change to one must be mirrored in the other to keep results equal.
        SecuritySettingsModel ret = new SecuritySettingsModel();
        var currentAccount = AccountContext.Current;
        var indId = currentAccount.IndividualId;


        // Owner-level link types: a Champion or Owner link held by the current individual yields
        // full rights below.
        var linkTypesOwner = new[]
        {
            (int)ApiConst.LinkType.Champion,
            (int)ApiConst.LinkType.Owner
        };
        var linkTypesContributor = new[]
        {
            (int)ApiConst.LinkType.Contributor
        };

        // Each of these types reduces to a list of achievement ids; a note, indicator or
        // deliverable may map to several achievements or to none.
        if (type == "ach" || type == "note" || type == "indicator" || type == "deliverable")
        {
            var achIds = new List<int>();
            
            if (type == "ach")
            {
                achIds.Add(id);
            }
            else if (type == "note")
            {
                // The link rows are loaded with ToList first, so the AchId projection runs in
                // memory.
                achIds.AddRange(Db.Set<CORAchToNote>()
                    .Where(x => x.NoteId == id)
                    .ToList()
                    .Select(x => x.AchId));
            }
            else if (type == "indicator")
            {
                achIds.AddRange(Db.Set<CORAchToAchIndicator>()
                    .Where(x => x.IndicatorId == id)
                    .ToList()
                    .Select(x => x.AchId));
            }
            else if (type == "deliverable")
            {
                achIds.AddRange(Db.Set<CORAchToAchDeliverable>()
                    .Where(x => x.DeliverableId == id)
                    .ToList()
                    .Select(x => x.AchId));
            }

            // One row per individual linked to each achievement, left-joined to the inheritance
            // row from the current individual (Ind1Id) to that linked individual (Ind2Id). rel is
            // null when no such row exists, and achievements with no individual links produce no
            // rows at all.
            var whereClauses =
                from a in Db.Set<CORAch>().Where(x => achIds.Contains(x.Id))
                join a2i in Db.Set<CORAchToInd>() on new { a.Id } equals new { Id = a2i.AchId }
                join i2i in Db.Set<CORIndToIndInheritance>() on new { IndId = a2i.IndId, IndId2 = indId }
                equals new { IndId = i2i.Ind2Id, IndId2 = i2i.Ind1Id } into i2iRelationship
                from rel in i2iRelationship.DefaultIfEmpty()
                select new
                {
                    ach = a,
                    a2iExplicit = a2i,
                    i2iRelationship = rel
                };

            // Materialized once so every check below runs in memory over the same rows.
            var list = whereClauses.ToList();

            // The item's own owner (or champion) has the same rights as the owner's direct manager.
            if (list.Any(x => x.a2iExplicit != null && x.a2iExplicit.IndId == indId && linkTypesOwner.Contains(x.a2iExplicit.LinkTypeId))
                || list.Any(x => x.a2iExplicit != null 
                              && x.i2iRelationship != null 
                              && x.i2iRelationship.Direction == Direction.Below
                              && x.i2iRelationship.Degree == 1))
            {
                // Full rights come from an owner-level link or from any linked individual one
                // degree Below the current one. Example: user 3 and achievement 10 linked to
                // individual 7; an inheritance row (Ind1Id 3, Ind2Id 7, Below, Degree 1) grants
                // these five flags even without a link of user 3's own.
                ret.CanAddNotes = true;
                ret.CanEditAchievement = true;
                ret.CanLinkAchToAch = true;
                ret.CanEditSecurity = true;
                ret.CanViewAchievement = true;
            }
            else if (HasAccessToAchievement(achIds.ToArray()))
            {
                // Otherwise view and linking depend on HasAccessToAchievement, which is true for
                // administrators and otherwise counts the achievements' rows in the unfiltered
                // hierarchy access sets.
                ret.CanViewAchievement = true;
                ret.CanLinkAchToAch = true;

                // A degree-1 Above relationship to a linked individual allows linking other
                // achievements up to this one.
                var one = list.Any(x => x.a2iExplicit != null
                                          && x.i2iRelationship != null
                                          && x.i2iRelationship.Direction == Direction.Above
                                          && x.i2iRelationship.Degree == 1);
                // A Contributor link held by the current individual adds the same linking flags
                // plus note adding; the two checks are independent and only ever add flags.
                var two = list.Any(x => x.a2iExplicit != null
                                        && x.a2iExplicit.IndId == indId
                                        && linkTypesContributor.Contains(x.a2iExplicit.LinkTypeId));

                if (one)
                {
                    ret.CanLinkAchToAch = true;
                    ret.CanLinkOtherAchUpToThisAch = true;
                }
                
                if (two)
                {
                    ret.CanLinkAchToAch = true;
                    ret.CanLinkOtherAchUpToThisAch = true;
                    ret.CanAddNotes = true;
                }
            }
        }
        else if (type == "ind")
        {
            // Individual editing depends only on the account having feature 40, whichever
            // individual is requested.
            if (AccountContext.Service.HasFeature(40))
            {
                ret.CanEditIndividual = true;
            }

            // With NoProxyAccessToIndAttachments on and a proxy account, the attachment check runs
            // as the underlying non-proxy individual; otherwise it runs as the current one.
            var noProxy = Db.Set<REFSetting>().GetSetting<bool>(x => x.NoProxyAccessToIndAttachments);

            var mainIndId = noProxy && currentAccount.IsProxy
                ? currentAccount.NonProxyAccount.IndividualId
                : indId;

            // Any Below row from mainIndId to the requested individual counts, at any degree; for
            // example, a row (Ind1Id 3, Ind2Id 12, Below, Degree 2) lets individual 3 see
            // individual 12's attachments.
            var superUser = Db.Set<CORIndToIndInheritance>().Count(x =>
                x.Ind1Id == mainIndId 
                && x.Ind2Id == id 
                && x.Direction == Direction.Below) > 0;

            // One's own record qualifies even with no inheritance rows.
            if (mainIndId == id || superUser)
            {
                ret.CanSeeIndAttachments = true;
            }
        }
        
        // Types other than these five, including null, fall through both branches and return the
        // model with no flags set here.
        return ret;
    }

    /// <summary>
    /// Internal asynchronous method to get the security settings for the given item
    /// </summary>
    /// <param name="id">The primary key of the item</param>
    /// <param name="type">The type of item. Allowed values - ach, note and ind.</param>
    /// <returns>Security settings</returns>
    private async Task<SecuritySettingsModel> GetSecuritySettingsInternalAsync(int id, string type)
    {
        // Used by GetSecuritySettingsAsync; database reads are awaited, but the
        // NoProxyAccessToIndAttachments setting is still read synchronously through GetSetting.
        SecuritySettingsModel ret = new SecuritySettingsModel();
        var currentAccount = AccountContext.Current;
        var indId = currentAccount.IndividualId;

        var linkTypesOwner = new[]
        {
            (int)ApiConst.LinkType.Champion,
            (int)ApiConst.LinkType.Owner
        };
        var linkTypesContributor = new[]
        {
            (int)ApiConst.LinkType.Contributor
        };

        if (type == "ach" || type == "note" || type == "indicator" || type == "deliverable")
        {
            var achIds = new List<int>();
            
            if (type == "ach")
            {
                achIds.Add(id);
            }
            else if (type == "note")
            {
                // Only the query for the matching type runs, and its rows are awaited before the
                // AchId values are projected in memory.
                var notes = await Db.Set<CORAchToNote>()
                    .Where(x => x.NoteId == id)
                    .ToListAsync();
                achIds.AddRange(notes.Select(x => x.AchId));
            }
            else if (type == "indicator")
            {
                var indicators = await Db.Set<CORAchToAchIndicator>()
                    .Where(x => x.IndicatorId == id)
                    .ToListAsync();
                achIds.AddRange(indicators.Select(x => x.AchId));
            }
            else if (type == "deliverable")
            {
                var deliverables = await Db.Set<CORAchToAchDeliverable>()
                    .Where(x => x.DeliverableId == id)
                    .ToListAsync();
                achIds.AddRange(deliverables.Select(x => x.AchId));
            }

            var whereClauses =
                from a in Db.Set<CORAch>().Where(x => achIds.Contains(x.Id))
                join a2i in Db.Set<CORAchToInd>() on new { a.Id } equals new { Id = a2i.AchId }
                join i2i in Db.Set<CORIndToIndInheritance>() on new { IndId = a2i.IndId, IndId2 = indId }
                equals new { IndId = i2i.Ind2Id, IndId2 = i2i.Ind1Id } into i2iRelationship
                from rel in i2iRelationship.DefaultIfEmpty()
                select new
                {
                    ach = a,
                    a2iExplicit = a2i,
                    i2iRelationship = rel
                };

            // Awaited once, and then each flag check below filters this in-memory list.
            var list = await whereClauses.ToListAsync();

            // The item's own owner (or champion) has the same rights as the owner's direct manager.
            if (list.Any(x => x.a2iExplicit != null && x.a2iExplicit.IndId == indId && linkTypesOwner.Contains(x.a2iExplicit.LinkTypeId))
                || list.Any(x => x.a2iExplicit != null 
                              && x.i2iRelationship != null 
                              && x.i2iRelationship.Direction == Direction.Below
                              && x.i2iRelationship.Degree == 1))
            {
                ret.CanAddNotes = true;
                ret.CanEditAchievement = true;
                ret.CanLinkAchToAch = true;
                ret.CanEditSecurity = true;
                ret.CanViewAchievement = true;
            }
            else if (HasAccessToAchievement(achIds.ToArray()))
            {
                ret.CanViewAchievement = true;
                ret.CanLinkAchToAch = true;

                var one = list.Any(x => x.a2iExplicit != null
                                        && x.i2iRelationship != null
                                        && x.i2iRelationship.Direction == Direction.Above
                                        && x.i2iRelationship.Degree == 1);
                var two = list.Any(x => x.a2iExplicit != null
                                        && x.a2iExplicit.IndId == indId
                                        && linkTypesContributor.Contains(x.a2iExplicit.LinkTypeId));

                if (one)
                {
                    ret.CanLinkAchToAch = true;
                    ret.CanLinkOtherAchUpToThisAch = true;
                }
                
                if (two)
                {
                    ret.CanLinkAchToAch = true;
                    ret.CanLinkOtherAchUpToThisAch = true;
                    ret.CanAddNotes = true;
                }
            }
        }
        else if (type == "ind")
        {
            if (AccountContext.Service.HasFeature(40))
            {
                ret.CanEditIndividual = true;
            }

            var noProxy = Db.Set<REFSetting>().GetSetting<bool>(x => x.NoProxyAccessToIndAttachments);

            var mainIndId = noProxy && currentAccount.IsProxy
                ? currentAccount.NonProxyAccount.IndividualId
                : indId;

            // CountAsync runs as a single COUNT query on the database; any result above zero
            // grants access.
            var superUserQuery = await Db.Set<CORIndToIndInheritance>().CountAsync(x =>
                x.Ind1Id == mainIndId
                && x.Ind2Id == id
                && x.Direction == Direction.Below);

            bool superUser = superUserQuery > 0;

            if (mainIndId == id || superUser)
            {
                ret.CanSeeIndAttachments = true;
            }
        }
        
        // The model here holds only what this method granted; IsAdmin and
        // CanLinkThisAchUpToOtherAch are left as the model had them.
        return ret;
    }
}
