/*
 * Loads one individual and the achievements linked to them as Owner, keeping those that
 * overlap the current fiscal year and whose status reference is not "8". It then fills each
 * achievement with approval details from its history and with its linked indicators, and returns
 * everything in a print model.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;


public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
{
	public async Task<IndPrintModel> GetPrintDataAsync(int indId)
	{
		// Throws AttainException when no individual has this id, before any other query runs.
		var ind = Db.Set<CORInd>().FirstOrDefault(x => x.Id == indId)
			?? throw new AttainException($"Individual #{indId} not found.");
		var fy = Utility.Filters.GetFiscalYearSettings();
		
		var agreedAchs = await Db.Set<CORAchToInd>()
			.Where(x => x.IndId == indId
				&& x.Role.Mask == Role.Owner)
			.Where(x => (!x.Ach.EndDate.HasValue || x.Ach.EndDate.Value >= fy.StartDate)
				&& (!x.Ach.StartDate.HasValue || x.Ach.StartDate.Value <= fy.EndDate)
				&& x.Ach.Status.InternalRef != "8")
			.Include(x => x.Ach)
			.Include(x => x.Ach.Status)
			.Select(x => new { ach = x.Ach, IncentiveValue = x.Incentive })
			.ToListAsync();

		var achs = agreedAchs.Select(x => new IndAchPrintModel
		{
			Id = x.ach.Id,
			Title = x.ach.Title,
			Deliverable = x.ach.Description,
			Status = x.ach.Status.ToItemModel(),
			IncentiveValue = x.IncentiveValue
		}).ToList();

			foreach (var ach in achs)
			{
				// Takes the history row with the highest AgreeCount, with ties going to the
				// earliest ModifiedAt; rows with zero agreements never qualify.
				var hist = Db.Set<CORAchHistory>()
					.Where(x => x.Id == ach.Id && x.AgreeCount > 0)
					.OrderByDescending(x => x.AgreeCount)
					.ThenBy(e => e.ModifiedAt)
					.FirstOrDefault();

				// Without a qualifying row, ApprovedAt and ApprovedBy stay unset.
				if (hist != null)
				{
					ach.ApprovedAt = hist.ModifiedAt;
					ach.ApprovedBy = E2M.GetIndNameByAccId(Db, hist.ModifiedBy);
				}

				// Runs one query per achievement.
				var indicators = await Db.Set<CORAchToAchIndicator>()
					.Where(x => x.AchId == ach.Id)
					.Include(x => x.Indicator)
					.Include(x => x.Indicator.Status)
					.Select(x => x.Indicator)
					.ToListAsync();

				ach.Indicators = indicators.Select(x => new IndicatorItemModel {
					Id = x.Id,
					Title = x.Title
				}).ToList();
			}

			return new IndPrintModel
			{
				Id = ind.Id,
				Title = ind.GetIndTitle(),
				Achievements = achs
			};
	}



}
