/*
 * Reads the individuals linked to an achievement through a role marked Primary and turns each one
 * into a light item model.
 */
using Attain.Contract.Models;
using Attain.Module.Communication.Storage;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.Communication.Core;

public static class CORAchExtensions
{
    /// <summary>
    /// Loads the link rows with the individual's status, type and subject, then converts them in
    /// memory, because ToItemModelLight cannot run inside the query.
    /// </summary>
    private static IList<IndItemModel> GetAchOwners(CORAch corAch, CommunicationDbContext Db)
    {
        return Db.Set<CORAchToInd>()
            .Where(x => x.AchId == corAch.Id && x.Role.Primary)
            .Include(x => x.Ind)
            .Include(x => x.Ind.Status)
            .Include(x => x.Ind.ItemType)
            .Include(x => x.Ind.ItemType.Subject)
            .ToList()
            .Select(x => x.Ind.ToItemModelLight(Db))
            .ToList();
    }
}
