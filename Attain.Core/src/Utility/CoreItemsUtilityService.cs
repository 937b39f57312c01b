/*
 * Lists the item types and the statuses of the core items (coreitem/types, coreitem/statuses, the AI
 * reference data). Both read the lists the filters keep in the cache (coreitem-itemtypes,
 * coreitem-statuses, evicted wherever a status or an item type is changed). types is a
 * comma-separated list of subject refs (ach, ind, ...), null or empty for every subject.
 * includeDisabled keeps the rows switched off (REFType.Active; REFStatus.Active, which is Enabled on
 * the status model). For an item type the statuses are those of its subject, narrowed to the ones
 * linked to the type (REFTypeToStatus) where it has links, and without the statuses kept for another
 * type (REFStatus.TypeId). currentStatusId is the status the item holds now: it stays in the list even
 * when it is disabled or not among the type's statuses, so the item's own status can still be shown.
 */
using Attain.Contract.Models;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

[ServiceExport(typeof(ICoreItemsUtilityService), typeof(IUtilityService))]
public class CoreItemsUtilityService(CoreDependencies coreDependencies) : UtilityService(coreDependencies), ICoreItemsUtilityService
{
    [LogBefore("get item types of '{types}' (includeDisabled='{includeDisabled}')")]
    public Task<ICollection<TypItemModel>> GetItemTypesAsync(string types = null, bool includeDisabled = false)
    {
        var subjects = SubjectRefs(types);

        ICollection<TypItemModel> itemTypes = Utility.Filters.GetCachedItemTypes()
            .Where(t => (subjects == null || subjects.Contains(t.SubjectInternalRef ?? string.Empty))
                        && (includeDisabled || t.Active))
            .ToList();

        return Task.FromResult(itemTypes);
    }

    [LogBefore("get statuses of '{types}' for item type #{itemTypeId} (includeDisabled='{includeDisabled}', current #{currentStatusId})")]
    public async Task<ICollection<StaItemModel>> GetStatusesAsync(string types = null, int? itemTypeId = null, bool includeDisabled = false, int? currentStatusId = null)
    {
        var subjects = SubjectRefs(types);

        var statuses = Utility.Filters.GetCachedStatuses()
            .Where(s => subjects == null || subjects.Contains(s.SubjectInternalRef ?? string.Empty));

        if (itemTypeId.HasValue)
        {
            var itemType = await Db.Set<REFType>().AsNoTracking()
                .Include(t => t.TypToSta)
                .FirstOrDefaultAsync(t => t.Id == itemTypeId.Value);

            if (itemType != null)
            {
                var linkedIds = itemType.TypToSta?.Select(x => x.StatusId).ToList() ?? new List<int>();
                var otherTypeIds = await Db.Set<REFStatus>()
                    .Where(s => s.TypeId != null && s.TypeId != itemType.Id)
                    .Select(s => s.Id)
                    .ToListAsync();

                statuses = statuses.Where(s => s.Id == currentStatusId
                    || (s.SubjectId == itemType.SubjectId
                        && (linkedIds.Count == 0 || linkedIds.Contains(s.Id))
                        && !otherTypeIds.Contains(s.Id)));
            }
        }

        return statuses
            .Where(s => includeDisabled || s.Enabled || s.Id == currentStatusId)
            .ToList();
    }

    private static HashSet<string> SubjectRefs(string types)
    {
        if (string.IsNullOrWhiteSpace(types))
        {
            return null;
        }

        return types.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }
}
