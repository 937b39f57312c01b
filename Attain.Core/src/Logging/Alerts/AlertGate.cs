using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Attain.Contract.Models.Logging;
using Attain.Core.Contract.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Logging.Alerts
{
    // Mail protection layer: decides per log payload whether to alert, suppresses duplicates inside the dedup window,
    // and carries the suppressed-since-last-send count. Purely in-memory. The per-component thresholds come from a
    // loader supplied by the caller; only the parsed ThresholdStore is memoized, briefly, so a mail burst doesn't
    // re-read it per payload. A load failure yields ThresholdStore.Defaults.
    [Export(typeof(IAlertGate), DependencyScope.Singleton)]
    public sealed class AlertGate : IAlertGate
    {
        public static readonly TimeSpan DefaultWindow = TimeSpan.FromMinutes(10);
        public static readonly TimeSpan DefaultThresholdCache = TimeSpan.FromMinutes(1);
        public const int DispatchHistory = 50;
        private const int CorrelationSweepAt = 5000;   // sweep backstop only — entries never live shorter than the window

        private readonly TimeSpan _thresholdCache;
        private readonly object _thresholdLock = new object();
        private ThresholdStore _thresholds;             // parsed thresholds; null until the first load
        private DateTime _thresholdsLoadedAt = DateTime.MinValue;
        private readonly ConcurrentDictionary<Guid, DateTime> _alertedCorrelations = new ConcurrentDictionary<Guid, DateTime>();
        private readonly ConcurrentDictionary<string, ThrottleEntry> _throttle = new ConcurrentDictionary<string, ThrottleEntry>(StringComparer.OrdinalIgnoreCase);
        private readonly LinkedList<AlertDispatchModel> _dispatched = new LinkedList<AlertDispatchModel>();   // status tail, newest first

        public AlertGate() : this(DefaultWindow, DefaultThresholdCache) { }

        public AlertGate(TimeSpan window, TimeSpan thresholdCache)
        {
            Window = window;
            _thresholdCache = thresholdCache;
        }

        public TimeSpan Window { get; }

        public static string UsageKey(string component, string method) => "usage:" + component + "|" + method;

        public static string ErrorKey(Type exceptionType) => "error:" + exceptionType.FullName;

        // Reload on first use and at most every threshold-cache interval (default 1 min). A loader failure or a null
        // result falls back to the built-in defaults; the failure is not logged, so a broken settings read can't loop
        // into the error alert.
        public ThresholdStore GetThresholds(Func<ThresholdStore> loader, DateTime now)
        {
            lock (_thresholdLock)
            {
                if (_thresholds != null && now - _thresholdsLoadedAt < _thresholdCache)
                {
                    return _thresholds;
                }
                try
                {
                    _thresholds = loader() ?? ThresholdStore.Defaults;
                }
                catch
                {
                    _thresholds = ThresholdStore.Defaults;
                }
                _thresholdsLoadedAt = now;
                return _thresholds;
            }
        }

        // Null = no alert (not a usage payload, unparsable, below threshold, muted, correlation already alerted,
        // or suppressed inside the dedup window). `thresholds` is the snapshot from GetThresholds.
        public PerformanceAlertDecision EvaluateUsage(LogPayload usage, ThresholdStore thresholds, DateTime now)
        {
            if (usage.Kind != LogPayloadKind.Usage || String.IsNullOrEmpty(usage.Component) || String.IsNullOrEmpty(usage.Method))
            {
                return null;
            }
            if (!TimeSpan.TryParse(usage.Performance, out var performance))
            {
                return null;
            }
            // A muted method never mails regardless of how slow it ran.
            var method = thresholds[usage.Component]?[usage.Method];
            if (method == null || method.Mute || performance.TotalMilliseconds < method.Threshold)
            {
                return null;
            }
            if (usage.CorrelationId.HasValue && usage.CorrelationId != Guid.Empty)
            {
                SweepCorrelations(now);
                if (!_alertedCorrelations.TryAdd(usage.CorrelationId.Value, now))
                {
                    return null;
                }
            }
            var key = UsageKey(usage.Component, usage.Method);
            var suppressed = Throttle(key, now);
            return suppressed == null ? null : new PerformanceAlertDecision(key, suppressed.Value);
        }

        // Null = no alert (the alert path's own exceptions, or inside the dedup window). Errors skip the thresholds.
        public ErrorAlertDecision EvaluateError(Exception exception, DateTime now)
        {
            // The alert path's own exceptions must not loop back into that path.
            if (exception is SendErrorAlertException || exception is MutedAlertException)
            {
                return null;
            }
            var key = ErrorKey(exception.GetType());
            var suppressed = Throttle(key, now);
            return suppressed == null ? null : new ErrorAlertDecision(key, suppressed.Value);
        }

        public void RecordDispatch(string kind, string key, Guid? correlationId, int suppressed, string jobId, DateTime now)
        {
            lock (_dispatched)
            {
                _dispatched.AddFirst(new AlertDispatchModel
                {
                    Time = now,
                    Kind = kind,
                    Key = key,
                    CorrelationId = correlationId,
                    Suppressed = suppressed,
                    JobId = jobId
                });
                while (_dispatched.Count > DispatchHistory)
                {
                    _dispatched.RemoveLast();
                }
            }
        }

        public AlertGateStatusModel Snapshot(DateTime now)
        {
            var status = new AlertGateStatusModel { WindowMinutes = (int)Window.TotalMinutes, RememberedCorrelations = _alertedCorrelations.Count };
            lock (_thresholdLock)
            {
                status.Thresholds = _thresholds == null ? null : JsonConvert.SerializeObject(_thresholds);
                status.ThresholdsLoadedAt = _thresholds == null ? (DateTime?)null : _thresholdsLoadedAt;
            }
            foreach (var entry in _throttle)
            {
                lock (entry.Value)
                {
                    status.Throttle.Add(new AlertThrottleEntryModel
                    {
                        Key = entry.Key,
                        LastSent = entry.Value.LastSent == DateTime.MinValue ? (DateTime?)null : entry.Value.LastSent,
                        Suppressed = entry.Value.Suppressed
                    });
                }
            }
            status.Throttle = status.Throttle.OrderByDescending(t => t.LastSent ?? DateTime.MinValue).ThenBy(t => t.Key).ToList();
            lock (_dispatched)
            {
                status.Dispatched = _dispatched.ToList();
            }
            return status;
        }

        // With a key: forget that one throttle entry. Without: empty the throttle map and the correlation map, and
        // drop the loaded thresholds so the next evaluation reloads them. The dispatch tail is kept.
        public void Reset(string key = null)
        {
            if (key != null)
            {
                _throttle.TryRemove(key, out _);
                return;
            }
            _throttle.Clear();
            _alertedCorrelations.Clear();
            lock (_thresholdLock)
            {
                // forget the loaded thresholds, so the next load re-reads them / falls back to the built-in defaults
                _thresholds = null;
                _thresholdsLoadedAt = DateTime.MinValue;
            }
        }

        // Window decision for one dedup key: returns the suppressed count to carry into the next mail (0 = a fresh window,
        // nothing folded in), or null while the key is still inside its window.
        private int? Throttle(string key, DateTime now)
        {
            var entry = _throttle.GetOrAdd(key, _ => new ThrottleEntry { LastSent = DateTime.MinValue });
            lock (entry)
            {
                if (now - entry.LastSent < Window)
                {
                    entry.Suppressed++;
                    return null;
                }
                var carried = entry.Suppressed;
                entry.Suppressed = 0;
                entry.LastSent = now;
                return carried;
            }
        }

        private void SweepCorrelations(DateTime now)
        {
            if (_alertedCorrelations.Count < CorrelationSweepAt)
            {
                return;
            }
            foreach (var pair in _alertedCorrelations)
            {
                if (now - pair.Value >= Window)
                {
                    _alertedCorrelations.TryRemove(pair.Key, out _);
                }
            }
        }

        private sealed class ThrottleEntry
        {
            public DateTime LastSent;
            public int Suppressed;
        }
    }
}
