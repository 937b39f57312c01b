/*
 * Supplies JSON configuration whose Build fills in the builder's default settings, then creates an
 * AttainKestrelJsonConfigurationProvider, passing it this source and the exclude-Kestrel flag
 * given to the constructor.
 */
using System.Text.Json;
using System.Xml.XPath;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Attain.Api;

public class AttainKestrelJsonConfigurationSource : JsonConfigurationSource
{
    private readonly bool                            _excludeKestrel;
    public AttainKestrelJsonConfigurationSource(bool excludeKestrel)
    {
        _excludeKestrel = excludeKestrel;
    }

    public override IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        // Runs before the provider is created, so the provider receives a source with its file
        // provider and load-error handler already set from the builder.
        EnsureDefaults(builder);
        return new AttainKestrelJsonConfigurationProvider(this, _excludeKestrel);
    }
}
