/*
 * Filters a list of achievement ids down to the rows the security query returns for the current
 * caller, accepting rows visible either in one workspace or globally. The returned DTOs come from
 * that query, not from the ids.
 */
using Attain.Contract.Dtos;
using Attain.Contract.Models;
using Attain.Core.Contract;

namespace Attain.Module.AI.Core.Security
{
    /// <summary>
    /// Trims an achievement id list to the records the current caller can actually
    /// read, using the security-controlled achievement list query.
    /// </summary>
    public static class AchievementAccess
    {
        /// <summary>
        /// The accessible subset of <paramref name="ids"/>.
        /// </summary>
        /// <param name="groundingWorkspaceId">
        /// When positive, an id also survives if it is accessible in that workspace,
        /// in addition to the ids accessible without a workspace pin.
        /// </param>
        public static List<SqlAchItemDto> TrimToAccessible(IUtilityServices utilityServices,
                                                           int[] ids,
                                                           int? groundingWorkspaceId)
        {
            ArgumentNullException.ThrowIfNull(utilityServices);
            ArgumentNullException.ThrowIfNull(ids);

            // An empty list is rejected because the filter treats no linked ids as no id filter at
            // all.
            if (ids.Length == 0)
                throw new ArgumentException("An empty id list would turn the id filter off.", nameof(ids));

            // Every other field is set wide open, with dates from MinValue to MaxValue and
            // inactive individuals included, so only access rights and the ids narrow the result;
            // a null workspace becomes 0.
            var filter = new FilterModel
            {
                WorkspaceId = groundingWorkspaceId ?? 0,
                Statuses = utilityServices.Filters.GetCachedStatuses(),
                RangePoints = utilityServices.Filters.GetRangePoints(true),
                Deleted = false,
                StartDate = DateTime.MinValue,
                EndDate = DateTime.MaxValue,
                InactiveIndividuals = true,
                LinkedAchievementsIds = ids
            };

            var accessible = utilityServices.Security.AchListQuery(out _, filter, 0, int.MaxValue, true, false).ToList();

            // Null, zero and negative workspaces all stop after a single pass.
            if (groundingWorkspaceId is not > 0)
                return accessible;

            // Second pass WITHOUT the workspace pin: ids accessible anywhere are legitimate
            // in any grounding context, so pinning must never narrow visibility below
            // global rights.
            filter.WorkspaceId = 0;
            var globallyAccessible = utilityServices.Security.AchListQuery(out _, filter, 0, int.MaxValue, true, false).ToList();

            // Example: ids 1,2,3 with a workspace pass of {1} and a global pass of {1,3} give
            // {1,3}, keeping the first pass's row for 1.
            return accessible.UnionBy(globallyAccessible, a => a.Id).ToList();
        }
    }
}
