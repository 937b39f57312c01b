/*
 * Registers PM2MetricsService as a hosted service, so the host starts and stops it with the
 * application, and returns the same collection for chaining.
 */
using IServiceCollection = Microsoft.Extensions.DependencyInjection.IServiceCollection;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Pm2;

public static class AttainModulePm2Extensions
{
    public static IServiceCollection AddPm2MetadataAndMetrics(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddHostedService<PM2MetricsService>();

        return services;
    }
}
