/*
 * Handles the "CORAch" action target. Create does not create anything and reports failure. Update
 * loads the achievement by ID, copies matching property values onto it by reflection, saves it,
 * and builds an output text.
 */
using System;
using Attain.Module.Hub.Configuration;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Attain.Storage.Entities;
using Attain.Module.Hub.Storage;

namespace Attain.Module.Hub.Core.ActionTargets;

[HubActionTargetExport("CORAch")]
public class CORAchHubActionTargetHandler : HubActionTargetHandlerBase, IHubActionTargetHandler
{
    public CORAchHubActionTargetHandler(HubCoreDependencies coreDependencies, Lazy<HubDbContext> lazyDb)
        : base(coreDependencies, lazyDb) { }

    protected override bool Create(int? parentId, Dictionary<string, object>? targetValues, string? field, string? value, out string output)
    {
        output = string.Empty;
        return false;
    }

    protected override bool Update(int? id, Dictionary<string, object>? targetValues, string? field, string? value, out string output)
    {
        try
        {
            var success = false;
            output = string.Empty;

            // Null or empty targetValues skip the lookup and return false with empty output.
            if (targetValues?.Count > 0)
            {
                var ach = Db.Set<CORAch>().FirstOrDefault(x => x.Id == id);
                if (ach != null)
                {
                    foreach (var kvp in targetValues)
                    {
                        // Keys must match a public property name exactly; unknown keys are ignored
                        // and do not count toward success.
                        var prop = ach.GetType().GetProperties().FirstOrDefault(x => x.Name == kvp.Key);
                        if (prop != null)
                        {
                            var convertedValue = ConvertValueToPropertyType(kvp.Value, prop.PropertyType, field, value);
                            prop.SetValue(ach, convertedValue);
                            success = true;
                        }
                    }

                    // A found achievement is saved even when no key matched, though the method
                    // then returns false.
                    Db.Set<CORAch>().Modify(ach);
                    Db.SaveChanges();

                    output = GenerateOutput(targetValues, id.Value, ach, "achievement");
                }
            }

            return success;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error handling integration systems update achievement.");
            output = string.Empty;
            return false;
        }
    }
}
