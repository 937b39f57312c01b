/*
 * Loads the departments of each person id in a batch with one read-only query: the same
 * department-link to department join that an individual's own model is built from (CORInd
 * ToModel), keyed by person, each person's departments once and ordered by title.
 */
using Attain.Contract.Models.Ai;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;

using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Utility;

public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
{
    /// <summary>
    /// Never returns null; every requested id gets an entry, empty when the person is in no
    /// department. Inactive departments are listed with Active false.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, IReadOnlyList<IndDepartmentItemModel>>> GetIndividualDepartmentsBatchAsync(int[] indIds)
    {
        var ids = (indIds ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToArray();
        var result = ids.ToDictionary(id => id, _ => (IReadOnlyList<IndDepartmentItemModel>)Array.Empty<IndDepartmentItemModel>());
        if (ids.Length == 0)
            return result;

        var db = Db;
        var departments = await db.Set<CORIndToDepartment>()
            .AsNoTracking()
            .Where(l => ids.Contains(l.IndId))
            .Join(
                db.Set<CORDepartment>().AsNoTracking(),
                l => l.DepartmentId,
                d => d.Id,
                (l, d) => new
                {
                    l.IndId,
                    d.Id,
                    d.Title,
                    d.Active
                })
            .Distinct()
            .ToListAsync();

        foreach (var byInd in departments.GroupBy(d => d.IndId))
            result[byInd.Key] = byInd
                .DistinctBy(d => d.Id)
                .OrderBy(d => d.Title)
                .Select(d => new IndDepartmentItemModel
                {
                    DepartmentId = d.Id,
                    Title = d.Title,
                    Active = d.Active
                })
                .ToList();

        return result;
    }
}
