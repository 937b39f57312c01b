using System;
using System.Globalization;
using Attain.Contract;

namespace Attain.Api.Configuration.MemoryGuard;


/// <summary>
/// The guard's decision logic. State and clock are passed in, so every branch
/// is testable without time travel or real memory pressure.
/// </summary>
/// <remarks>
/// Escalation is deliberately two-stage: over the soft limit the excess is
/// first treated as GC slack and the live-heap measurement decides whether a
/// restart becomes pending. A pending restart then waits for a quiet moment,
/// the preferred window, or the maximum wait, and is held back by the cooldown.
/// </remarks>
public sealed class MemoryGuardPolicy
{
    private readonly MemoryGuardSettings _settings;
    private readonly (TimeOnly Start, TimeOnly End)? _window;

    public MemoryGuardPolicy(MemoryGuardSettings settings)
    {
        _settings = settings;
        _window = ParseWindow(settings.PreferredWindow);
    }

    /// <summary>
    /// One evaluation pass. Measures the live heap at most once, and mutates
    /// state only when a restart becomes pending.
    /// </summary>
    public MemoryGuardAction Evaluate(MemoryGuardSample sample, MemoryGuardState state, DateTime nowUtc, DateTime nowLocal, out string reason)
    {
        if (sample.WorkingSetMb >= _settings.HardLimitMb)
        {
            reason = $"working set {sample.WorkingSetMb} MB is at or above the hard limit of {_settings.HardLimitMb} MB";
            return Gate(state, nowUtc, ref reason);
        }

        if (state.PendingSinceUtc == null && sample.WorkingSetMb < _settings.SoftLimitMb)
        {
            reason = $"working set {sample.WorkingSetMb} MB is below the soft limit of {_settings.SoftLimitMb} MB";
            return MemoryGuardAction.None;
        }

        if (state.PendingSinceUtc == null)
        {
            var liveHeapMb = sample.MeasureLiveHeapMb();
            if (liveHeapMb < _settings.LiveHeapLimitMb)
            {
                reason = $"working set {sample.WorkingSetMb} MB but live heap after a full collection is {liveHeapMb} MB, below the limit of {_settings.LiveHeapLimitMb} MB; the excess is GC slack";
                return MemoryGuardAction.Slack;
            }
            state.PendingSinceUtc = nowUtc;

            reason = $"live heap after a full collection is {liveHeapMb} MB, above the limit of {_settings.LiveHeapLimitMb} MB (working set {sample.WorkingSetMb} MB); restart pending";
            return MemoryGuardAction.Scheduled;
        }

        var waited = nowUtc - state.PendingSinceUtc.Value;
        var quietFor = nowUtc - sample.LastRequestCompletedUtc;
        var quiet = sample.InFlightRequests == 0 && quietFor >= TimeSpan.FromSeconds(_settings.QuietWindowSeconds);
        var inWindow = _window is not null && InWindow(TimeOnly.FromDateTime(nowLocal), _window.Value);
        var overdue = waited >= TimeSpan.FromMinutes(_settings.MaxWaitForQuietMinutes);

        if (!quiet && !inWindow && !overdue)
        {
            reason = $"restart pending for {(int)waited.TotalMinutes} min, waiting for a quiet moment ({sample.InFlightRequests} requests in flight, last finished {(int)quietFor.TotalSeconds} s ago)";
            return MemoryGuardAction.None;
        }

        var trigger =
            quiet ? $"no requests for {(int)quietFor.TotalSeconds} s" :
            inWindow ? "inside the preferred restart window" :
            $"waited {(int)waited.TotalMinutes} min for a quiet moment";

        reason = $"pending restart, {trigger} (working set {sample.WorkingSetMb} MB, {sample.InFlightRequests} requests in flight)";
        return Gate(state, nowUtc, ref reason);
    }

    /// <summary>
    /// A hard-limit or pending-restart trigger, held back while a recent guard restart is still inside the cooldown.
    /// </summary>
    private MemoryGuardAction Gate(MemoryGuardState state, DateTime nowUtc, ref string reason)
    {
        var cooldown = TimeSpan.FromHours(_settings.CooldownHours);
        if (state.LastRestartUtc is { } last && nowUtc - last < cooldown)
        {
            var waiting = cooldown - (nowUtc - last);
            reason += $"; suppressed, previous guard restart {(int)(nowUtc - last).TotalMinutes} min ago, cooldown of {_settings.CooldownHours} h has {(int)waiting.TotalMinutes} min left; this looks like a leak";
            return MemoryGuardAction.Suppressed;
        }
        return MemoryGuardAction.Restart;
    }

    /// <summary>
    /// Membership in a preferred-restart window that may wrap midnight.
    /// </summary>
    public static bool InWindow(TimeOnly now, (TimeOnly Start, TimeOnly End) window) =>
        window.Start <= window.End
            ? now >= window.Start && now <= window.End
            : now >= window.Start || now <= window.End;

    /// <summary>
    /// Parses an 'HH:mm-HH:mm' value; empty means no window. Throws on garbage
    /// so a typo does not silently disable the preference.
    /// </summary>
    public static (TimeOnly Start, TimeOnly End)? ParseWindow(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        var parts = text.Split('-', 2, StringSplitOptions.TrimEntries);
        if (parts.Length == 2 &&
            TimeOnly.TryParseExact(parts[0], "HH:mm", null, DateTimeStyles.None, out var start) &&
            TimeOnly.TryParseExact(parts[1], "HH:mm", null, DateTimeStyles.None, out var end))
        {
            return (start, end);
        }

        throw new ArgumentException($"MemoryGuard.PreferredWindow must be 'HH:mm-HH:mm' or empty, got '{text}'.", nameof(text));
    }
}
