namespace Attain.Api.Configuration.MemoryGuard;

using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

/// <summary>
/// A background service that watches the process's memory use and restarts the process
/// gracefully when it outgrows its limit.
/// </summary>
/// <remarks>
/// The service does nothing at all unless <c>Attain:MemoryGuard:Enabled</c> is set. <para />
/// Once it decides to restart, it asks the host to stop gracefully. <para />
/// The moment of the last restart survives the restart by being written to the content root.
/// </remarks>
public sealed class MemoryGuardService : BackgroundService
{
    /// <summary>The cooldown file, in the content root.</summary>
    public const string CooldownFileName = "memory-guard.last";

    private readonly MemoryGuardSettings _settings;
    private readonly MemoryGuardPolicy _policy;
    private readonly RequestActivityTracker _activity;
    private readonly IHostApplicationLifetime _lifetime;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly string _cooldownFilePath;
    private readonly MemoryGuardState _state = new();

    /// <summary>Initializes a new instance of the <see cref="MemoryGuardService"/> class.</summary>
    /// <param name="settings">The application settings.</param>
    /// <param name="activity">The tracker of in-flight requests.</param>
    /// <param name="lifetime">The host's lifetime, used to stop the process.</param>
    /// <param name="scopeFactory">The scope factory for resolving the log outside a request.</param>
    /// <param name="environment">The hosting environment, for the cooldown file's location.</param>
    public MemoryGuardService(
        AttainSettings settings,
        RequestActivityTracker activity,
        IHostApplicationLifetime lifetime,
        IServiceScopeFactory scopeFactory,
        IHostEnvironment environment)
    {
        _settings = settings.MemoryGuard
            ?? throw new InvalidOperationException("MemoryGuardService registered without an Attain:MemoryGuard section.");
        _policy = new MemoryGuardPolicy(_settings);
        _activity = activity;
        _lifetime = lifetime;
        _scopeFactory = scopeFactory;
        _cooldownFilePath = Path.Combine(environment.ContentRootPath, CooldownFileName);
        _state.LastRestartUtc = this.ReadLastRestart();
    }

    /// <inheritdoc />
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (!this._settings.Enabled)
        {
            return;
        }

        try
        {
            await Task.Delay(TimeSpan.FromSeconds(Math.Max(0, this._settings.StartupGraceSeconds)), stoppingToken);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        this.Report(
            MemoryGuardAction.None,
            $"memory guard active: soft {this._settings.SoftLimitMb} MB, live heap {this._settings.LiveHeapLimitMb} MB, hard {this._settings.HardLimitMb} MB, check every {this._settings.CheckIntervalSeconds} s"
                + (this._state.LastRestartUtc is { } previous ? $", previous guard restart at {previous:u}" : string.Empty));

        using PeriodicTimer timer = new(TimeSpan.FromSeconds(Math.Max(1, this._settings.CheckIntervalSeconds)));
        while (await WaitForTick(timer, stoppingToken))
        {
            try
            {
                if (this.Check())
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                WriteConsole.Error($"memory guard: check failed: {ex}");
            }
        }
    }

    /// <summary>Takes one sample, runs the policy, and acts on the decision. Returns true
    /// when the guard has asked the host to stop.</summary>
    private bool Check()
    {
        MemoryGuardSample sample = new(
            Environment.WorkingSet / (1024 * 1024),
            MeasureLiveHeapMb,
            this._activity.InFlight,
            this._activity.LastCompletedUtc);

        DateTime nowUtc = DateTime.UtcNow;
        MemoryGuardAction action = this._policy.Evaluate(sample, this._state, nowUtc, nowUtc.ToLocalTime(), out string reason);

        switch (action)
        {
        case MemoryGuardAction.None:
            // A timer that was pending and then came below the limit again is worth one line;
            // the steady state is not.
            if (this._state.PendingSinceUtc is not null)
            {
                WriteConsole.Info("memory guard: " + reason);
            }

            return false;

        case MemoryGuardAction.Slack:
        case MemoryGuardAction.Scheduled:
            this.Report(action, reason);
            return false;

        case MemoryGuardAction.Suppressed:
            // It suppresses on every tick while the process is over the limit, so a sustained
            // breach would otherwise write the same line every check interval.
            if (this._state.LastSuppressedLogUtc is null
                || nowUtc - this._state.LastSuppressedLogUtc >= TimeSpan.FromSeconds(this._settings.CheckIntervalSeconds * 10))
            {
                this._state.LastSuppressedLogUtc = nowUtc;
                this.Report(action, reason);
            }

            return false;

        case MemoryGuardAction.Restart:
            this.Report(action, reason);
            this.WriteLastRestart(nowUtc);
            this._lifetime.StopApplication();
            return true;

        default:
            return false;
        }
    }

    /// <summary>Forces a collection, so the figure is the memory the process still needs
    /// rather than what the current Gen2 budget has not yet reclaimed.</summary>
    private static long MeasureLiveHeapMb()
    {
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: true);
        return GC.GetTotalMemory(forceFullCollection: false) / (1024 * 1024);
    }

    /// <summary>
    /// The next tick, or false once the host is shutting down.
    /// </summary>
    private static Task<bool> WaitForTick(PeriodicTimer timer, CancellationToken token)
    {
        try
        {
            return timer.WaitForNextTickAsync(token).AsTask();
        }
        catch (OperationCanceledException)
        {
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Writes to the application log when it is available, otherwise to the console.
    /// </summary>
    private void Report(MemoryGuardAction action, string reason)
    {
        try
        {
            using IServiceScope scope = this._scopeFactory.CreateScope();
            ILog log = scope.ServiceProvider.GetRequiredService<ILog>();
            switch (action)
            {
            case MemoryGuardAction.Restart:
                log.Warning("Memory guard is restarting the process gracefully: {0}", reason);
                break;
            case MemoryGuardAction.Suppressed:
                log.Error("Memory guard suppressed a restart: {0}", reason);
                break;
            case MemoryGuardAction.Scheduled:
                log.Warning("Memory guard: {0}", reason);
                break;
            default:
                log.Info("Memory guard: {0}", reason);
                break;
            }
        }
        catch (Exception ex)
        {
            WriteConsole.Error($"memory guard: could not write to the application log: {ex.Message}");

            string message = "memory guard: " + reason;
            switch (action)
            {
            case MemoryGuardAction.Restart:
                WriteConsole.Warn($"memory guard: restarting the process gracefully, {reason}");
                break;
            case MemoryGuardAction.Suppressed:
                WriteConsole.Error(message);
                break;
            case MemoryGuardAction.Scheduled:
                WriteConsole.Warn(message);
                break;
            default:
                WriteConsole.Info(message);
                break;
            }
        }
    }

    /// <summary>
    /// Reads the last restart moment, or nothing when there has been none or the file cannot
    /// be read. A missing or garbled file never stops the service.
    /// </summary>
    private DateTime? ReadLastRestart()
    {
        try
        {
            if (File.Exists(this._cooldownFilePath)
                && DateTime.TryParse(
                    File.ReadAllText(this._cooldownFilePath).Trim(),
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out DateTime recorded))
            {
                return recorded;
            }
        }
        catch (Exception ex)
        {
            WriteConsole.Warn($"memory guard: could not read {CooldownFileName}: {ex.Message}");
        }

        return null;
    }

    /// <summary>Writes the restart moment, as the round-trip "o" format so the time zone is
    /// kept. A failure is written to the console and otherwise ignored.</summary>
    private void WriteLastRestart(DateTime nowUtc)
    {
        try
        {
            File.WriteAllText(this._cooldownFilePath, nowUtc.ToString("o", CultureInfo.InvariantCulture));
        }
        catch (Exception ex)
        {
            WriteConsole.Warn($"memory guard: could not write {CooldownFileName}: {ex.Message}");
        }
    }
}
