/*
 * Picks one ILog implementation from the configured logging mode. Channel mode adds a singleton
 * channel and a hosted service that flushes it. Redis mode adds a hosted drain service, and
 * Hangfire mode adds only the writer. Any other mode, including missing settings, falls back to
 * DbLog. ILog is scoped in every case.
 */
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Core.Logging;
using Attain.Core.Logging.Channel;
using Attain.Core.Logging.Hangfire;
using Attain.Core.Logging.Redis;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Configuration;

/// <summary>
/// Registers the log writer (ILog) of the configured Attain:Logging:Mode, Direct when none is set,
/// with the background service that drains its queue.
/// </summary>
public static class AttainLoggingServiceCollectionExtensions
{
    public static IServiceCollection AddAttainLogging(this IServiceCollection services, LoggingSettings? logging)
    {
        // Null settings or a null Mode become Direct, which reaches the default branch.
        switch (logging?.Mode ?? LoggingMode.Direct)
        {
            case LoggingMode.Channel:
                services.AddSingleton<ILogChannel, LogChannel>();
                services.AddHostedService<ChannelLogFlushService>();
                services.AddScoped<ILog, ChannelLog>();
                break;
            case LoggingMode.Redis:
                services.AddHostedService<RedisLogDrainService>();
                services.AddScoped<ILog, RedisLog>();
                break;
            // The Hangfire writer relies on the server that AttainCore adds listening on
            // "usagelogs", which happens only when Hangfire and Workers are both on.
            case LoggingMode.Hangfire:
                services.AddScoped<ILog, HangfireLog>();
                break;
            default:
                services.AddScoped<ILog, DbLog>();
                break;
        }

        return services;
    }
}
