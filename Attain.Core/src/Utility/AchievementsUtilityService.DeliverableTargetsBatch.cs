/*
 * Loads, for a batch of deliverable ids, a capped page of linked targets for each deliverable
 * together with that deliverable's full target count, for the deliverables batch to attach to its
 * models. One grouped query counts the target links per deliverable. A second query takes the
 * first N links per deliverable, ordered by target id, in one round trip. The two results are then
 * joined in memory by deliverable id.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models.Ai;

using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;

using Attain.Storage;
using Attain.Storage.Entities;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

using System.Linq.Expressions;

namespace Attain.Core.Utility;

public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
{
	#region DeliverableTargets

	/// <summary>
	/// Returns a map keyed by deliverable id. A deliverable with no link to an existing target gets
	/// no key, so callers must read a missing key as no targets.
	/// </summary>
	private async Task<Dictionary<int, (IList<AchTargetItemModel> Targets, int Total)>> GetDeliverableTargetsBatchAsync(AttainDbContext db, int[] deliverableIds, int takePerDeliverable)
	{
		Dictionary<int, (IList<AchTargetItemModel> Targets, int Total)> result = [];
		// An empty id array or a zero or negative page size returns the empty map before any query
		// runs.
		if (deliverableIds.Length == 0 || takePerDeliverable <= 0)
		{
			return result;
		}

		// Without this feature the result is empty, and callers cannot tell it apart from
		// deliverables that have no targets.
		if (!AccountContext.Service.HasFeature((int)FeatureType.DeliverableTargetsEnabled))
		{
			Log.Warning("Account does not have access to the Deliverable Targets feature in AchievementsUtilityService.GetDeliverableTargetsBatchAsync.");
			return result;
		}

		// Fetch counts per deliverable (no row hydration).
		var totals = await db.Set<AchDeliverableToAchTarget>()
			.AsNoTracking()
			.Where(tl => deliverableIds.Contains(tl.DeliverableId) && tl.Target != null)
			.GroupBy(tl => tl.DeliverableId)
			.Select(g => new { DeliverableId = g.Key, Count = g.Count() })
			.ToListAsync();
		var totalsMap = totals.ToDictionary(c => c.DeliverableId, c => c.Count);

		// Single query to fetch the top-N targets per deliverable in one round trip.
		var rows = await db.Set<AchDeliverable>()
			.AsNoTracking()
			.Where(d => deliverableIds.Contains(d.Id))
			.SelectMany(d => d.TargetLinks
				.Where(tl => tl.Target != null)
				.OrderBy(tl => tl.TargetId)
				.Take(takePerDeliverable))
				.Select(tl => new
				{
					tl.DeliverableId,
					tl.TargetId,
					Title = tl.Target.Title,
					Value = tl.Target.Value,
					ConditionRef = tl.Target.ConditionRef,
					Unit = tl.Target.Type != null ? tl.Target.Type.Title : null
				})
			.ToListAsync();

		foreach (var group in rows.GroupBy(r => r.DeliverableId))
		{
			var stats = group.OrderBy(r => r.TargetId).ToList();
			// Both queries skip links with no target, so the count normally covers the page. If no
			// count row exists, the page length is used instead: 3 rows and no count give a total
			// of 3.
			int total = totalsMap.TryGetValue(group.Key, out int c) ? c : stats.Count;
			// Any ConditionRef other than GreaterThanOrEqual, including unknown values, maps to
			// "lte".
			result[group.Key] = (stats.Select(r => new AchTargetItemModel
			{
				TargetId = r.TargetId,
				Label = r.Title!,
				Condition = r.ConditionRef == (int)TargetConditionEnum.GreaterThanOrEqual ? "gte" : "lte",
				Value = r.Value,
				Unit = r.Unit
			}).ToList(), total);
		}

		return result;
	}

	#endregion
}
