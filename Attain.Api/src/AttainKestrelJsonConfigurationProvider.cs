/*
 * Loads a JSON configuration file the way the standard JSON provider does. When asked to at
 * construction, it then strips every key under the Kestrel endpoints section, so endpoints defined
 * in that file do not reach the merged configuration.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.Primitives;
using System;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;

namespace Attain.Api
{
    /// <summary>
    /// JSON configuration provider that can exclude the 'Kestrel:Endpoints' settings.
    /// </summary>
    public class AttainKestrelJsonConfigurationProvider
        : JsonConfigurationProvider
    {
        private readonly bool _excludeKestrel;

        public AttainKestrelJsonConfigurationProvider(
            JsonConfigurationSource source,
            bool excludeEndpoints
        ) : base(source)
        {
            _excludeKestrel = excludeEndpoints;
        }

        public override void Load()
        {
            // Must run first: it fills Data from the file, and the filter below works on those
            // flattened, colon-separated keys.
            base.Load();

            if (_excludeKestrel)
            {
                // Remove all keys beginning with "Kestrel:Endpoints"
                var keysToRemove =
                    Data.Keys
                        .Where(k =>
                            k.StartsWith("Kestrel:Endpoints", StringComparison.OrdinalIgnoreCase))
                        .ToList();

                foreach (var key in keysToRemove)
                    Data.Remove(key);
            }
        }
    }
}
