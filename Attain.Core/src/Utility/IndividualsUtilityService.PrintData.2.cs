/*
 * Builds the print model for one individual. It throws AttainException when the id is unknown,
 * then loads the achievements linked to that individual with role mask 4 whose dates overlap the
 * current fiscal year and whose status reference is not "8". Each achievement is then given
 * approval details from one history row and its indicator items, with separate queries per
 * achievement.
 */
using System.Linq.Expressions;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

[ServiceExport(typeof(IIndividualsUtilityService), typeof(IUtilityService))]
public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
{
    public async Task<IndPrintModel> GetIndPrint(int indId)
    {
        var ind = Db.Set<CORInd>().FirstOrDefault(x => x.Id == indId)
            ?? throw new AttainException($"Individual #{indId} not found.");
        var fy = Utility.Filters.GetFiscalYearSettings();
        // A missing StartDate or EndDate counts as open-ended. An achievement that ended before
        // fy.StartDate is dropped, while one with no dates is kept.
        var achs = await Db.Set<CORAchToInd>()
            .Where(x => x.IndId == indId
                && (int)x.Role.Mask == 4
                && (!x.Ach.EndDate.HasValue || x.Ach.EndDate >= fy.StartDate)
                && (!x.Ach.StartDate.HasValue || x.Ach.StartDate <= fy.EndDate)
                && x.Ach.Status.InternalRef != "8")
            .Include(x => x.Ach)
            .Include(x => x.Ach.Status)
            .Select(x => new { ach = x.Ach, IncentiveValue = x.Incentive })
            .ToListAsync();
        var achList = achs.Select(x => new IndAchPrintModel
        {
            Id = x.ach.Id,
            Title = x.ach.Title,
            Deliverable = x.ach.Description,
            Status = x.ach.Status.ToItemModel(),
            IncentiveValue = x.IncentiveValue
        }).ToList();
        foreach (var ach in achList)
        {
            // Only rows with AgreeCount above 0 count, and the highest count wins. For counts of 2
            // and 3, the row with 3 is used, and equal counts go to the earlier ModifiedAt.
            var history = Db.Set<CORAchHistory>()
                .Where(x => x.Id == ach.Id && x.AgreeCount > 0)
                .OrderByDescending(x => x.AgreeCount).ThenBy(e => e.ModifiedAt)
                .FirstOrDefault();
            if (history != null)
            {
                ach.ApprovedAt = history.ModifiedAt;
                ach.ApprovedBy = Db.GetIndNameByAccId(history.ModifiedBy);
            }
            var indicators = await Db.Set<CORAchToAchIndicator>()
                .Where(x => x.AchId == ach.Id)
                .Include(x => x.Indicator)
                .Include(x => x.Indicator.Status)
                .Select(x => x.Indicator)
                .ToListAsync();
            // Indicators are loaded with their Status, so ToItemModel can map each one without a
            // further lookup.
            ach.Indicators = indicators.Select(x => x.ToItemModel()).ToList();
        }
        return new IndPrintModel
        {
            Id = ind.Id,
            Title = ind.GetIndTitle(),
            Achievements = achList
        };
    }
}
