/*
 * Finds, for each requested individual id, the ids of the parents linked to it through CORIndToInd
 * rows with a role mask of 16, ordered by parent details.
 */
namespace Attain.Core.Utility
{
    using System.Collections.Generic;
    using System.Linq;
    using Attain.Contract.Models;
    using Attain.Core.Contract;
    using Attain.Core.Contract.Utility;
    using Attain.Core.Utility;
    using Attain.Storage.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Threading.Tasks;

    public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
    {
        public async Task<IReadOnlyDictionary<int, IReadOnlyList<int>>> GetRelatedSetCorInd(int[] indIds)
        {
            // Null or empty input returns an empty dictionary and skips the database query.
            if (indIds == null || indIds.Length == 0)
            {
                return new Dictionary<int, IReadOnlyList<int>>();
            }

            // Sorting by parent status id, then last, preferred and first name runs in the
            // database before ToListAsync; the in-memory grouping keeps that order inside each
            // child's list, and a child with no matching link gets no key.
            return (from g in (await Db.Set<CORIndToInd>().AsNoTracking().Where((CORIndToInd link) => indIds.Contains(link.ChildId) && (int)link.Role.Mask == 16).OrderBy((CORIndToInd link) => link.Parent.Status.Id)
                    .ThenBy((CORIndToInd link) => link.Parent.LastName)
                    .ThenBy((CORIndToInd link) => link.Parent.PreferredName)
                    .ThenBy((CORIndToInd link) => link.Parent.FirstName)
                    .Select((CORIndToInd link) => new cm<int, int>(link.ChildId, link.ParentId))
                    .ToListAsync()).GroupBy((cm<int, int> link) => link.ChildId)
                    select new
                    {
                        // Distinct removes a parent id that links to the same child more than
                        // once.
                        Id = g.Key,
                        Parents = g.Select((cm<int, int> link) => link.ParentId).Distinct().ToList()
                    }).ToDictionary(g => g.Id, g => (IReadOnlyList<int>)g.Parents);
        }
    }
}
