/*
 * Only when a port is given, replaces the configuration sources with appsettings.json and the
 * environment-specific file, both optional and reloaded on change. It then adds environment
 * variables and command-line arguments, and makes Kestrel listen on that port. Without a port the
 * builder is returned untouched.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using System;

namespace Attain.Api.Configuration;

public static class AttainWebApplicationConfigurationExtensions
{
    public static WebApplicationBuilder ConfigureWebApplication(this WebApplicationBuilder builder, string[] args, int? port)
    {
        // Configure WebApplicationBuilder
        if (port.HasValue)
        {
            // Clearing drops every source the default builder added. The order of the additions
            // below matters because later sources override earlier keys: command-line values beat
            // environment variables, which beat both JSON files.
            builder.Configuration.Sources.Clear();

            // Add custom JSON configuration sources
            var jsonConfigSource = new AttainKestrelJsonConfigurationSource(excludeKestrel: true)
            {
                Path = "appsettings.json",
                Optional = true,
                ReloadOnChange = true,
            };
            builder.Configuration.Sources.Add(jsonConfigSource);

            var jsonConfigSourceEnv = new AttainKestrelJsonConfigurationSource(excludeKestrel: true)
            {
                Path = $"appsettings.{builder.Environment.EnvironmentName}.json",
                Optional = true,
                ReloadOnChange = true,
            };
            builder.Configuration.Sources.Add(jsonConfigSourceEnv);

            // Add environment variables and command-line arguments
            builder.Configuration
                .AddEnvironmentVariables()
                .AddCommandLine(args);

            // Configure Kestrel to listen on the specified port
            builder.WebHost.ConfigureKestrel(options =>
            {
                // ListenLocalhost binds loopback addresses only, so the port is unreachable from
                // other machines.
                options.ListenLocalhost(port.Value); // Listen on the specified port
            });
        }
        return builder;
    }
}
