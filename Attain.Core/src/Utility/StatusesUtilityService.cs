/*
 * Changes one column of the REFStatus row with the given id, after the site-settings feature check
 * runs. SetFieldAsync just wraps SetField in an already completed task. Only the field names
 * "order" and "requires", compared case-insensitively, change data, and each change is saved
 * before the "coreitem-statuses" cache entry is evicted.
 */
using Attain.Core.Contract.Utility;
using Attain.Contract.Enums;
using Attain.Core.Contract.Aspects;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

[ServiceExport(typeof(IStatusesUtilityService), typeof(IUtilityService))]
public class StatusesUtilityService(CoreDependencies coreDependencies): UtilityService(coreDependencies), IStatusesUtilityService
{
    [LogBefore("set the status #{id} field '{field}' to '{value}'")]
    public Task<bool> SetFieldAsync(int id, string field, string value)
    {
        return Task.FromResult(SetField(id, field, value));
    }

    [LogBefore("set the status #{id} field '{field}' to '{value}'")]
    public bool SetField(int id, string field, string value)
    {
        AccountContext.Service.ValidateFeature((int)FeatureType.SiteSettingsEnabled);
        if (field.ToLower() == "order")
        {
            int order = 0;
            var status = Db.Set<REFStatus>().FirstOrDefault(s => s.Id == id);
            // A missing id or a non-integer value such as "abc" skips the update, save and
            // eviction.
            if (status != null && int.TryParse(value, out order))
            {
                status.Order = order;
                Db.SaveChanges();
                Cache.Evict("coreitem-statuses");
            }
        }
        if (field.ToLower() == "requires")
        {
            var status = Db.Set<REFStatus>().FirstOrDefault(s => s.Id == id);
            StatusRequires requires = default;
            // Enum.TryParse accepts a member name or a number; text that does not parse is ignored
            // without error.
            if (status != null && Enum.TryParse(value, out requires))
            {
                status.Requires = requires;
                Db.SaveChanges();
                Cache.Evict("coreitem-statuses");
            }
        }
        // Returns true even when the field name is unknown or nothing changed.
        return true;
    }
}
