/*
 * Registers QueuedHostedService as a hosted service and BackgroundTaskQueue as the single shared
 * IBackgroundTaskQueue, returning the same collection for chaining.
 */
using Attain.Api.Configuration.Jobs;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Configuration;

public static class AttainFastQueueServiceCollectionExtensions
{
    public static IServiceCollection AddAttainFastQueues(this IServiceCollection services)
    {
        services.AddHostedService<QueuedHostedService>();
        services.AddSingleton<IBackgroundTaskQueue, BackgroundTaskQueue>();
        
        return services;
    }
}
