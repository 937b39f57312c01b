/*
 * Serves the site-administration alert screens: a status view and test performance and error
 * alerts. Status combines the alert gate's snapshot, the alert settings, the newest alert-related
 * log rows and the mail routing. Each test checks the feature, optionally clears the gate's
 * throttle for its key, and builds a result holding recipients and redirect. It then writes a log
 * row that the gate may turn into an email. Only after that row is written does it read the gate
 * snapshot and look for a dispatch with the same kind, key and correlation id.
 */
using System.Linq.Expressions;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Storage;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Admin;

[ServiceExport(typeof(IAlertsAdminService), typeof(IAdminService), DependencyScope.Scoped)]
public class AlertsAdminService(CoreDependencies coreDependencies, Attain.Core.Logging.Alerts.IAlertGate gate, LogsDbContext logsDb, AttainDbContext db, Attain.Contract.AttainSettings settings) : AdminService(coreDependencies), IAlertsAdminService
{
    public const string TestComponent = "AlertTest";
    public const string TestMethod = "Performance";

    /// <summary>
    /// Added to the configured threshold so the traced time is strictly above it rather than equal
    /// to it.
    /// </summary>
    private static readonly TimeSpan OverThresholdBy = TimeSpan.FromSeconds(1);
    /// <summary>
    /// A log row counts as alert-related when its message contains any one of these substrings.
    /// </summary>
    private static readonly string[] AlertMessageMarkers = new[]
    {
        "Requested performance alert email.", "Requested error alert email.",
        "Error Alert for ", "Performance Alert for "
    , "Error trying to send a performance alert", "Error trying to send an error alert"};

    [LogBefore("get the alerts status")]
    public async Task<Attain.Contract.Models.Logging.AlertsStatusModel> GetStatusAsync(CancellationToken cancellationToken)
    {
        AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled);
        var status = new Attain.Contract.Models.Logging.AlertsStatusModel
        {
            Gate = gate.Snapshot(DateTime.UtcNow),
            Recipients = db.Set<REFSetting>().GetSetting<string>(x => x.PerformanceAlertEmail),
            EmailEnabled = db.Set<REFSetting>().GetSetting<bool>(x => x.EmailNotifications),
            ThresholdMs = db.Set<REFSetting>().GetSetting<int>(x => x.PerformanceAlertThreshold),
            Recent = await GetRecentAsync(50, cancellationToken)
        };
        (status.RedirectTo, status.FailSafe) = MailRouting();
        return status;
    }

    /// <summary>
    /// The newest log rows of the last seven days whose message carries an alert marker.
    /// </summary>
    public async Task<IList<Attain.Contract.Models.Logging.AlertLogEntryModel>> GetRecentAsync(int take, CancellationToken cancellationToken)
    {
        var since = DateTime.UtcNow.AddDays(-7);
        var candidates = logsDb.Set<Attain.Storage.Logging.Entities.SYSApiLog>().AsNoTracking()
            .Where(l => l.Time >= since);
        // Builds one OR chain from the markers: the null seed is replaced by the first marker's
        // match, and each later match is joined with Or. The array is never empty, so the result
        // is never null.
        var byMarker = AlertMessageMarkers.Aggregate((System.Linq.Expressions.Expression<Func<Attain.Storage.Logging.Entities.SYSApiLog, bool>>)null,
            (acc, marker) =>
            {
                Expression<Func<Attain.Storage.Logging.Entities.SYSApiLog, bool>> match = l => l.Message != null && l.Message.Contains(marker);
                return acc == null ? match : Or(acc, match);
            });
        // Sorting by descending Id before Take keeps the highest Ids, so at most `take` rows come
        // back.
        var recent = await candidates.Where(byMarker).OrderByDescending(l => l.Id).Take(take)
            .Select(l => new Attain.Contract.Models.Logging.AlertLogEntryModel
            {
                Id = l.Id,
                Time = l.Time,
                Level = l.Level,
                Message = l.Message,
                CorrelationId = l.CorrelationId
            }).ToListAsync(cancellationToken);
        // Only the Kind changes, to UTC; the clock value stays as stored, so callers read it as
        // UTC.
        foreach (var entry in recent) entry.Time = DateTime.SpecifyKind(entry.Time, DateTimeKind.Utc);
        return recent;
    }

    [LogBefore("send a test performance alert (bypass throttle: {bypassThrottle})")]
    public Attain.Contract.Models.Logging.AlertTestResultModel TestPerformance(bool bypassThrottle)
    {
        AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled);
        var key = Attain.Core.Logging.Alerts.AlertGate.UsageKey(TestComponent, TestMethod);
        // Clearing this key first lets the gate send even if a test alert already went out within
        // the window.
        if (bypassThrottle) gate.Reset(key);
        // The null-conditional step makes `threshold` null when the store has no entry for the
        // test component, which then takes the muted branch.
        var threshold = Utility.Communication.GetPerformanceThresholds()[TestComponent]?[TestMethod];
        var result = Routed(new Attain.Contract.Models.Logging.AlertTestResultModel { Kind = "performance", CorrelationId = CorrelationId() });
        if (threshold is null || threshold.Mute)
        {
            // Returns early, so Performance stays unset and Dispatched keeps its default.
            result.Reason = "The threshold store mutes AlertTest.Performance (or its default); nothing can alert for it.";
            return result;
        }
        // With a threshold of 2000 ms, the elapsed time is 3 s.
        var elapsed = TimeSpan.FromMilliseconds(threshold.Threshold) + OverThresholdBy;
        result.Performance = elapsed.ToString();
        // This row has to be logged before Outcome, because Outcome reads the snapshot expecting a
        // dispatch made for it.
        Log.TraceApi(TestComponent, TestMethod, elapsed, "test alert requested from Site Settings");
        return Outcome(result, key, "performance", bypassThrottle);
    }

    [LogBefore("send a test error alert (bypass throttle: {bypassThrottle})")]
    public Attain.Contract.Models.Logging.AlertTestResultModel TestError(bool bypassThrottle)
    {
        AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled);
        var key = Attain.Core.Logging.Alerts.AlertGate.ErrorKey(typeof(Attain.AlertTestException));
        if (bypassThrottle) gate.Reset(key);
        var result = Routed(new Attain.Contract.Models.Logging.AlertTestResultModel { Kind = "error", CorrelationId = CorrelationId() });
        // Uses 0 in the message when there is no current account.
        var accountId = AccountContext.Current?.Id ?? 0;
        Log.Error(new Attain.AlertTestException($"Test error alert requested from Site Settings by account {accountId} at {DateTime.UtcNow:u}."), "Test error alert.");
        return Outcome(result, key, "error", bypassThrottle);
    }

    [LogBefore("reset the alert gate (key: {key})")]
    public void Reset(string key)
    {
        AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled);
        gate.Reset(string.IsNullOrWhiteSpace(key) ? null : key);
    }

    private Attain.Contract.Models.Logging.AlertTestResultModel Outcome(
        Attain.Contract.Models.Logging.AlertTestResultModel result, string key, string kind, bool bypassThrottle)
    {
        return Resolve(result, gate.Snapshot(DateTime.UtcNow), key, kind, bypassThrottle, gate.Window, DateTime.UtcNow);
    }

    /// <summary>
    /// The gate's observable state turned into the outcome of a test alert, with the reason
    /// when it was not dispatched.
    /// </summary>
    public static Attain.Contract.Models.Logging.AlertTestResultModel Resolve(
        Attain.Contract.Models.Logging.AlertTestResultModel result,
        Attain.Contract.Models.Logging.AlertGateStatusModel snapshot,
        string key, string kind, bool bypassThrottle, TimeSpan window, DateTime now)
    {
        // Both ids must match, so a dispatch from another request with the same key doesn't count.
        // Two null correlation ids compare equal here.
        var ours = snapshot.Dispatched.FirstOrDefault(d => d.Kind == kind
            && d.Key.Equals(key, StringComparison.OrdinalIgnoreCase)
            && d.CorrelationId == result.CorrelationId);
        if (ours is not null)
        {
            result.Dispatched = true;
            result.JobId = ours.JobId;
            result.Reason = null;
            return result;
        }
        // With a window of 10 minutes and a last send 4 minutes ago, the result is throttled and
        // reports the suppressed count. With no entry, or an older send, the wording depends only
        // on bypassThrottle.
        var entry = snapshot.Throttle.FirstOrDefault(t => t.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
        result.Dispatched = false;
        result.Reason = entry?.LastSent is { } last && now - last < window
            ? $"Throttled: the last {kind} test alert went out at {last:u}; {entry.Suppressed} suppressed since. Tick 'bypass throttle' to send anyway."
            : bypassThrottle
                ? "The gate did not dispatch; the hooks are not wired into this log transport or the row never reached the gate."
                : "The gate did not dispatch (not throttled); check that the log transport carries the alert hooks.";
        return result;
    }

    /// <summary>
    /// Sets the configured alert recipients and the mail redirect address on the result.
    /// </summary>
    private Attain.Contract.Models.Logging.AlertTestResultModel Routed(
        Attain.Contract.Models.Logging.AlertTestResultModel result)
    {
        result.Recipients = db.Set<REFSetting>().GetSetting<string>(x => x.PerformanceAlertEmail);
        result.RedirectTo = MailRouting().RedirectTo;
        return result;
    }

    /// <summary>
    /// The redirect address when SendMailProductionMode holds one; otherwise no redirect, with the
    /// fail safe set unless the setting is "true".
    /// </summary>
    private (string RedirectTo, bool FailSafe) MailRouting()
    {
        // A value containing '@' becomes the redirect with the fail safe off. "true" in any case
        // gives no redirect and no fail safe. Null, empty or any other value gives no redirect
        // with the fail safe on.
        var redirect = settings.SendMailProductionMode ?? string.Empty;
        return redirect.Contains('@') ? (redirect, false) : (null, !redirect.Equals("true", StringComparison.OrdinalIgnoreCase));
    }

    private Guid? CorrelationId()
    {
        // Any failure while reading the request context yields a null id. Resolve then matches
        // only dispatches that also have no correlation id.
        try { return AccountContext.Service.GetRequestContext().CorrelationId; }
        catch { return null; }
    }

    /// <summary>
    /// Both lambdas are invoked on one shared parameter, so the combined predicate tests the same
    /// row against a, then b.
    /// </summary>
    private static Expression<Func<T, bool>> Or<T>(Expression<Func<T, bool>> a, Expression<Func<T, bool>> b)
    {
        var parameter = Expression.Parameter(typeof(T));
        return Expression.Lambda<Func<T, bool>>(
            Expression.OrElse(Expression.Invoke(a, parameter), Expression.Invoke(b, parameter)), parameter);
    }
}
