using System.Diagnostics;
using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
{
    string TryGetLinkedAchievements(AchModel achModel, ref Stopwatch sw)
    {
        return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
        {
            var id = achModel.Id;
            var acc = AccountContext.Current;

            var rangePoints = Utility.Filters.GetRangePoints(true);

            var achLinksParent = Db.Set<CORAchToAch>()
                .Include(x => x.Child)
                .Include(x => x.Parent)
                .Where(x => x.ParentId == id)
                .ToList()
                .Select(x => new { LinkSide = "child", x.LinkTypeId, LinkAchId = x.Child?.Id, Ach = x.Child! });

            var achLinksChildren = Db.Set<CORAchToAch>()
                .Include(x => x.Child)
                .Include(x => x.Parent)
                .Where(x => x.ChildId == id)
                .ToList()
                .Select(x => new { LinkSide = "parent", x.LinkTypeId, LinkAchId = x.Parent?.Id, Ach = x.Parent! });

            var achLinks = achLinksParent.Union(achLinksChildren);
            var linkedAchievementsIds = achLinks.Select(x => x.Ach.Id).ToArray();
            if (linkedAchievementsIds.Count() <= 0)
            {
                internalLogs += $"GetAch[AchLinks]: {swInternal.ElapsedMilliseconds} ms; ";
                return;
            }

            var achLinkTypes = Db.Set<REFLinkType>().ToList();

            internalLogs += $"GetAch[achLinksIds]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();

            var filterModel = new FilterModel
            {
                Statuses = Utility.Filters.GetCachedStatuses(),
                RangePoints = rangePoints,

                Deleted = false,
                StartDate = DateTime.MinValue,
                EndDate = DateTime.MaxValue,
                InactiveIndividuals = true,

                LinkedAchievementsIds = linkedAchievementsIds
            };

            var achModelDtos = Utility.Security.AchListQuery(out int count, filterModel, 0, int.MaxValue, true, false)
                .ToList();

            var achModels = achModelDtos
                .Select(a => a.ToItemModel(Db, acc!))
                .ToList();

            internalLogs += $"GetAch[achModels]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();

            var defaultLinkTypes = new[] { 1, 5 };

            var achLinksModels = achModels.Select(x =>
            {
                var model = new AchItemLinkedModel(x);

                var link = achLinks.FirstOrDefault(z => z.Ach.Id == x.Id);
                if (link is not null)
                {
                    var linkType = achLinkTypes.First(z => z.Id == link.LinkTypeId);
                    model.LinkTypeId = link.LinkTypeId;
                    model.LinkType = !defaultLinkTypes.Contains(linkType.InternalRef) ? linkType.Title : string.Empty;
                    model.LinkSide = link.LinkSide;
                }

                return model;
            }).ToList();

            internalLogs += $"GetAch[achLinksModels]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();

                achModel.AchLinks = achLinksModels
                    .OrderByDescending(x => x.LinkSide)
                    .ThenBy(x => x.Status.Order)
                    .ThenByDescending(x => x.EndDate)
                    .ToList();

            internalLogs += $"GetAch[AchLinks]: {swInternal.ElapsedMilliseconds} ms; ";
        });
    }
    
    string TryGetLinkedIndividuals(AchModel achModel, ref Stopwatch sw)
    {
        return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
        {
            var id = achModel.Id;

            var rangePoints = Utility.Filters.GetRangePoints(true);
            
            var indLinks = Db.Set<CORAchToInd>().Where(x => x.AchId == id).ToList();

            var indLinksIds = indLinks.Select(x => x.IndId).ToArray();
            if (indLinksIds.Count() <= 0)
            {
                internalLogs += $"GetAch[IndLinks]: {swInternal.ElapsedMilliseconds} ms; ";
                return;
            }

            var indLinkTypes = Db.Set<REFLinkType>().ToList();

            internalLogs += $"GetAch[indLinksIds]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();

            var filterModel = new FilterModel
            {
                Statuses = [.. Utility.Filters.GetCachedStatuses().Where(x => x.SubjectTitle == "Individual")],
                RangePoints = rangePoints,

                LinkedIndividualsIds = indLinksIds
            };

            var indIdsSecured = Utility.Security.IndListQuery(out int countSecured, filterModel, 0, int.MaxValue, true)
                .ToList()
                .Select(x => x.Id)
                .ToList();

            IEnumerable<IndItemModel> indModelsUnsecured = Db.Set<CORInd>()
                .Include(x => x.Status)
                .Include(x => x.ItemType)
                .Where(x => indLinksIds.Contains(x.Id))
                .ToList()
                .Select(x => x.ToItemModel(true))
                .ToList()
                .Select(x => { x.Unsecured = !indIdsSecured.Contains(x.Id); return x; });

            internalLogs += $"GetAch[indModels]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();

            var managerLinks = Db.Set<CORIndToInd>()
                .Where(x => indLinksIds.Contains(x.ChildId) && x.Role.Mask == Role.Manager)
                .Include(x => x.Parent)
                .Include(x => x.Parent.Status)
                .Include(x => x.Parent.Accounts)
                .ToList()
                .GroupBy(x => x.ChildId)
                .ToDictionary(
                    x => x.Key,
                    g => g.OrderBy(x => x.Parent.LastName)
                        .ThenBy(x => x.Parent.PreferredName)
                        .ThenBy(x => x.Parent.FirstName)
                        .Select(x => x.Parent.ToItemWithColor())
                        .ToList()
                );

            internalLogs += $"GetAch[indManagers]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();

            var indLinksModels = indModelsUnsecured.Select(x =>
            {
                var model = new IndItemLinkedToAchModel(x);
                if (!x.Unsecured && managerLinks.TryGetValue(x.Id, out var value))
                {
                    model.PrimaryInds = value;
                }

                var link = indLinks.FirstOrDefault(z => z.IndId == x.Id);
                if (link is not null)
                {
                    var linkType = indLinkTypes.First(z => z.Id == link.LinkTypeId);
                    model.LinkTypeId = link.LinkTypeId;
                    model.LinkType = linkType.Title;
                    model.LinkSide = "parent";
                    model.MinEffort = link.MinEffort;
                    model.MaxEffort = link.MaxEffort;
                    model.HasEffort = link.MinEffort != null && link.MaxEffort != null;
                    model.Incentive = link.Incentive;
                }
                return model;
            });

            internalLogs += $"GetAch[indLinksModels]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();

            achModel.IndLinks = indLinksModels
                .OrderBy(x => x.LastName)
                .ThenBy(x => x.FirstName)
                .ToList();

            internalLogs += $"GetAch[IndLinks]: {swInternal.ElapsedMilliseconds} ms; ";
        });
    }

    string TryGetAchievementSecurity(AchModel achModel, CORAch ach, ref Stopwatch sw)
    {
        return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
        {
        achModel.SecurityRoles = [];

        internalLogs += $"GetAch[Permissions]: {swInternal.ElapsedMilliseconds} ms; ";
        });
    }

    // The achievement's notes as its sticky notes (the note types that the update keeps apart, "nct" and "nml", are left out the same way).
    string TryGetAchievementNotes(AchModel achModel, ref Stopwatch sw)
    {
        return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
        {
            achModel.StickyNotes = Db.Set<CORNote>()
                .Include(n => n.Type)
                .Where(n => n.AchToNote.Any(x => x.AchId == achModel.Id) && n.Type.InternalRef != "nct" && n.Type.InternalRef != "nml")
                .OrderByDescending(n => n.ModifiedAt)
                .ToList()
                .Select(n => n.ToItemModel(Db))
                .ToList();

            internalLogs += $"GetAch[AchNotes]: {swInternal.ElapsedMilliseconds} ms; ";
        });
    }

#if false // another version (AchNotesModel, SecurityRole, AchNotesAccessMask, ApplicationRole, EmployeeFlags exist nowhere): the notes are read as sticky notes above
    string TryGetAchievementNotes(AchModel achModel, ref Stopwatch sw)
    {
        return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
        {
            var acc = AccountContext.Current;

            achModel.AchNotes = new AchNotesModel();

            var sec = Security.Ach(achModel.Id, acc);
            var secRolesNote = Db.Set<SecurityRole>()
                .Where(x => x.SecurityTable.SubTable!.Title == $"{Table.Achievement}")
                .Where(x => x.Category!.Title == $"{Security.AchNotesAccess}")
                .ToList();

            foreach (var secRole in secRolesNote)
            {
                var rangeId = sec
                    .Where(x => x.CategoryTitle == Security.AchNotesAccess.ToString())
                    .Select(x => x.RangeId)
                    .FirstOrDefault();
                var range = rangeId == null ? null : Db.Set<SecurityRange>().Where(x => x.Id == rangeId).FirstOrDefault();
                var isApplicableRange = range == null;

                const int none = (int)AchNotesAccessMask.None;

                if (secRole.Mask == none || !isApplicableRange)
                    continue;

                var isApplicableRole =
                        secRole.Role!.Title switch
                        {
                            nameof(ApplicationRole.EmployeeNotes) =>
                                Utility.EmployeeFlags(acc, ApplicationRole.EmployeeNotes),

                            nameof(ApplicationRole.OrganizationNotes) =>
                                Utility.EmployeeFlags(acc, ApplicationRole.OrganizationNotes),

                            _ => false
                        };

                if (!isApplicableRole)
                    continue;

                foreach (AchNotesAccessMask pre in Enum.GetValues(typeof(AchNotesAccessMask)))
                {
                    if (pre == AchNotesAccessMask.None || (int)pre != secRole.Mask || !isApplicableRange)
                        continue;

                    switch (pre)
                    {
                        case AchNotesAccessMask.EmployeeNotesRW:
                        case AchNotesAccessMask.EmployeeNotesR:
                            achModel.AchNotes.EmployeeNotes = true;
                            break;

                        case AchNotesAccessMask.EmployeeNotesW:
                            break;

                        case AchNotesAccessMask.OrganizationNotesRW:
                        case AchNotesAccessMask.OrganizationNotesR:
                            achModel.AchNotes.OrganizationNotes = true;
                            break;

                        case AchNotesAccessMask.OrganizationNotesW:
                            break;
                    }
                }
            }

            internalLogs += $"GetAch[AchNotes]: {swInternal.ElapsedMilliseconds} ms; ";
        });
    }
#endif
}
