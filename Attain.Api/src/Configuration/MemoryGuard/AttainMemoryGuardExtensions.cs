using Attain.Contract;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Configuration.MemoryGuard;

/// <summary>
/// Registration helpers for the memory guard. Used from Program.cs.
/// </summary>
public static class AttainMemoryGuardExtensions
{
    /// <summary>
    /// Registers the request activity tracker, and the guard service itself
    /// only when MemoryGuard.Enabled is set.
    /// </summary>
    public static IServiceCollection AddAttainMemoryGuard(this IServiceCollection services, AttainSettings settings)
    {
        services.AddSingleton<RequestActivityTracker>();

        var guard = settings.MemoryGuard;
        if (guard?.Enabled == true)
        {
            // Surface a bad window at boot.
            MemoryGuardPolicy.ParseWindow(guard.PreferredWindow);
            services.AddHostedService<MemoryGuardService>();

            WriteConsole.Info($"Memory guard enabled: soft {guard.SoftLimitMb} MB, live heap {guard.LiveHeapLimitMb} MB, hard {guard.HardLimitMb} MB, cooldown {guard.CooldownHours} h.");
        }
        else
        {
            WriteConsole.Info("Memory guard disabled.");
        }

        return services;
    }

    /// <summary>
    /// Registers the in-flight request counter. Call before MapControllers so it
    /// wraps the whole endpoint pipeline.
    /// </summary>
    public static IApplicationBuilder UseAttainRequestActivity(this IApplicationBuilder app)
    {
        return app.UseMiddleware<RequestActivityMiddleware>();
    }
}
