using Attain.Contract.Logging;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.Sources.Configuration;

/// <summary>
/// Reads a global REFSetting of the Sources module by its reference, falling back to a default
/// when the setting is missing or can't be read.
/// </summary>
public static class SettingsHelper
{
    public static T GetSetting<T>(DbContext db, string internalRef, T defaultValue, ILog log)
    {
        try
        {
            var settings = db.Set<REFSetting>();
            if (!settings.AsNoTracking().Any(s => s.InternalRef == internalRef))
            {
                log?.Warning("Setting '{0}' not found, using default '{1}'.", internalRef, defaultValue);
                return defaultValue;
            }

            return settings.GetSetting<T>(internalRef);
        }
        catch (Exception ex)
        {
            log?.Warning(ex, "Failed to read setting '{0}', using default '{1}'.", internalRef, defaultValue);
            return defaultValue;
        }
    }
}
