/*
 * Builds, for each achievement, a list of filter range points describing how its owners relate to
 * the given individual. Achievements with several owners or range points trigger two queries: one
 * for their primary owners, then one for the individual's inheritance relations to those owners.
 * Other achievements use only the direction and degree carried on the DTO.
 */
using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Utility;

public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService, IUtilityService, IServiceWithCache
{
	public static async Task<Dictionary<int, IList<FilterRangePointModel>>> GetAvailableAchRangePointsAsync(
		IList<SqlAchItemDto> achievements, int individualId, AttainDbContext db)
	{
		// An achievement needs the extra lookup when it has more than one owner or more than one
		// range point.
		var multiOwnerIds = achievements
			.Where(a => a.OwnerCount > 1 || a.RangePointsCount > 1)
			.Select(a => a.Id)
			.Distinct()
			.ToArray();

		Dictionary<int, int[]> multiOwnerRelations = [];

		Dictionary<int, List<(int direction, int degree)>> multiOwnerIndRelations = [];
		if (multiOwnerIds.Length > 0)
		{
			// Only owner links whose role is primary are counted.
			var allItems = await db.Set<CORAchToInd>().AsNoTracking()
				.Where(x => multiOwnerIds.Contains(x.AchId) && x.Role!.Primary)
				.Select(x => new { x.AchId, x.IndId })
				.ToListAsync();

			multiOwnerRelations = allItems.GroupBy(x => x.AchId)
				.ToDictionary(g => g.Key, g => g.Select(x => x.IndId).Distinct().ToArray());

			var allOwnerIds = allItems.Select(x => x.IndId).Distinct().ToArray();

			// Relations are read from the individual's side (Ind1Id) toward each owner and grouped
			// by owner.
			multiOwnerIndRelations = (await db.Set<CORIndToIndInheritance>().AsNoTracking()
				.Where(x => x.Ind1Id == individualId && allOwnerIds.Contains(x.Ind2Id))
				.Select(x => new { x.Ind2Id, x.Direction, x.Degree })
				.ToListAsync())
				.GroupBy(x => x.Ind2Id).ToDictionary(g => g.Key, g => g.Select(x => ((int)x.Direction, x.Degree)).ToList());
		}

		Dictionary<int, IList<FilterRangePointModel>> achRangePoints = [];
		foreach (var ach in achievements)
		{
			// DTOs that repeat an Id reuse the list built for the first one.
			if (!achRangePoints.ContainsKey(ach.Id))
			{
				var rangePoints = new List<FilterRangePointModel>();
				SqlAchItemDtoExtensions.GetRangePointFromDto(rangePoints, ach.OwnerDirection, ach.OwnerDegree);
				foreach (var ownerId in multiOwnerRelations.GetValueOrDefault(ach.Id, []))
					foreach (var relation in multiOwnerIndRelations.GetValueOrDefault(ownerId, []))
						SqlAchItemDtoExtensions.GetRangePointFromDto(rangePoints, relation.direction, relation.degree);
				// The DTO's own point and the owner points can coincide, so duplicates by Id and
				// Level are dropped.
				achRangePoints[ach.Id] = rangePoints.DistinctBy(x => new { x.Id, x.Level }).ToList();
			}
		}

		return achRangePoints;
	}
}
