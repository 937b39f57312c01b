/*
 * Points Sfx at the given service provider and resolves AttainModuleScim through it once, after
 * checking that the application builder is also an IHost.
 */
using Attain.Module.Scim;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using System;

namespace Microsoft.Extensions.DependencyInjection;

public static class AttainDependencyDiscoveryExtensions
{
    public static IApplicationBuilder UseAttainDependencies(this IApplicationBuilder builder, IServiceProvider provider)
    {
        ArgumentNullException.ThrowIfNull(builder, nameof(builder));

        if (builder is not IHost host)
        {
            throw new ArgumentException("Provided builder is not an instance of " + typeof(IHost).FullName + ".", nameof(host));
        }

        Sfx.SetDefaultResolver(provider);

        try
        {
            // Any failure here is swallowed, so startup continues without it.
            Sfx.Resolve<AttainModuleScim>();
        }
        catch
        {
        }

        return builder;
    }
}
