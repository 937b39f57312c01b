/*
 * Looks up links between individuals for a set of individual ids and returns the results keyed by
 * individual id. GetAllTheSchoolLinks runs one employee-role query and groups the ordered parent
 * ids per individual. GetIndividualsLinkedTo builds two deferred queries: individual-to-individual
 * links and ACH records. It runs them one after the other on the same context before reading them. It
 * then adds EIR staff links and maps everything into one IndLinksResultModel per individual.
 */
using Attain.Contract.Models;
using Attain.Contract.Models.Ai;
using Microsoft.EntityFrameworkCore;
using Attain.Storage.Entities;
using Attain.Core.Contract.Utility;
using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract;

namespace Attain.Core.Utility;

[ServiceExport(typeof(IIndividualsUtilityService), typeof(IUtilityService))]
public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
{

    /// <summary>
    /// Gets all of the individual's school (employing individuals) links for the specified individuals ignoring
    /// the end dates.
    /// </summary>
    /// <param name="indIds">The ind ids.</param>
    /// <returns></returns>
    public async Task<IReadOnlyDictionary<int, IReadOnlyList<int>>> GetAllTheSchoolLinks(int[] indIds)
    {
        // A null or empty id array returns an empty dictionary without querying.
        if(indIds is null || indIds.Length == 0)
            return new Dictionary<int, IReadOnlyList<int>>();
        // Keeps only employee-role links whose child is one of the requested ids. Results are
        // ordered by the parent's status id, then by the parent's names, so each individual's
        // schools come out in that order.
        var result = await Db.Set<CORIndToInd>().AsNoTracking()
                             .Where(link => indIds.Contains(link.ChildId) && link.Role.Mask == IndPosition.Employee)
                             .OrderBy(link => link.Parent.Status.Id)
                             .ThenBy(link => link.Parent.LastName)
                             .ThenBy(link => link.Parent.PreferredName)
                             .ThenBy(link => link.Parent.FirstName)
                             .Select(link => new { link.ChildId, link.ParentId }).ToListAsync();
        // GroupBy and Distinct keep the query order and the first occurrence of each id. For
        // example, if child 7 has rows for parents 3, 9 and 3 again, the result is 7 → [3, 9].
        return result.GroupBy(link => link.ChildId).ToDictionary(g => g.Key, g => g.Select(link => link.ParentId).Distinct().ToList() as IReadOnlyList<int>);
    }

    /// <summary>
    /// Gets the ACH links for the specified individuals.
    /// </summary>
    /// <param name="indIds">The ind ids.</param>
    /// <returns></returns>
    public async Task<IReadOnlyDictionary<int, IndLinksResultModel>> GetIndividualsLinkedTo(int[] indIds)
    {
        // The inner join on Id keeps only ACH rows whose Id matches a non-historical, submitted
        // AuxiliaryPlan.
        var ach = Db.Set<CORAch>()
                    .Include(a => a.Status)
                    .Join(
                        Db.Set<AuxiliaryPlan>().Where(a => !a.IsHistorical && a.IsSubmitted),
                        a => a.Id,
                        p => p.Id,
                        (a, p) => a);
        // A link is kept only if its ToDate equals some SchoolYear's ToDate. If several school
        // years share that date, the join repeats the link, and Distinct collapses the repeats.
        var indToInds = Db.Set<CORIndToInd>()
                              .Include(l => l.Parent.Status)
                              .Join(
                                  Db.Set<SchoolYear>(),
                                  link => link.ToDate,
                                  sy => sy.ToDate,
                                  (link, sy) => link);
        // Both dictionaries start empty and are replaced by the query results below.
        IReadOnlyDictionary<int, Ach[]> achResult = new Dictionary<int, Ach[]>();
        IReadOnlyDictionary<int, Ind> indResult = new Dictionary<int, Ind>();
        // The queries share one context, so they run one after the other and each is awaited
        // before the next starts, so the code below reads complete results.
        indResult = await GetInds(indToInds.Where(l => indIds.Contains(l.ChildId)).Distinct());
        achResult = (await ach.AsNoTracking().Where(a => indIds.Contains(a.ChildId)).ToArrayAsync())
                        .GroupBy(a => a.ChildId)
                        .ToDictionary(g => g.Key, g => g.ToArray());
        var eirIndLinks = await GetEirStaffLinks(indResult.Values.ToList());
        // Keys come only from indResult. Individuals without ACH or EIR entries get empty arrays.
        return indResult.ToDictionary(m => m.Key, m => new IndLinksResultModel()
        {
            IndLinks = m.Value.Links.Select(a => new IndLinksModel
            {
                Id = a.Parent.Id,
                FirstName = a.Parent.FirstName,
                PreferredName = a.Parent.PreferredName,
                LastName = a.Parent.LastName,
                StatusId = a.Parent.Status.Id,
                RoleId = a.Role.Mask,
                RoleName = a.Role.Name,
                StatusCode = a.Parent.Status.Code,
                StatusName = a.Parent.Status.Name
            }).ToArray(),
            AchLinks = achResult.TryGetValue(m.Key, out var achLinks) ? achLinks.Select(a => new AchLinksModel
            {
                Id = a.Id,
                ChildId = a.ChildId,
                ParentId = a.ParentId,
                AcademicYear = a.AcademicYear,
                NameLocation = a.Name,
                Ein = a.Ein,
                StatusName = a.Status.Name
            }).ToArray() : [],
            IndEirLinks = eirIndLinks.TryGetValue(m.Key, out var indEirLink) ? indEirLink : []
        });

    }
}
