/*
 * Declares item type and status lookups that can be narrowed by a types string, an item type id or
 * a current status id, with includeDisabled false by default.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Utility;

public interface ICoreItemsUtilityService : IUtilityService, IServiceWithCache
{
	Task<ICollection<TypItemModel>> GetItemTypesAsync(string types = null, bool includeDisabled = false);

	Task<ICollection<StaItemModel>> GetStatusesAsync(string types = null, int? itemTypeId = null, bool includeDisabled = false, int? currentStatusId = null);
}
