/*
 * Turns usage and error log payloads into mail alerts. Each hook returns at once inside an
 * AlertScope, then asks the shared gate for a decision and stops when the gate returns null.
 * Dispatch queues the send on the job scheduler, or sends it inline when enqueueing throws. The
 * hook then records the resulting job id with the gate.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;

namespace Attain.Core.Logging.Alerts
{
    // The concrete bridge for the logging usage/error paths: it queues the alert send on the job scheduler and
    // falls back to an inline send when the enqueue fails.
    [Export(typeof(ILogAlertHooks), DependencyScope.Scoped)]
    public sealed class LogAlertHooks : ILogAlertHooks
    {
        /// <summary>
        /// Recorded as the job id when the send ran inline or the scheduler returned no id.
        /// </summary>
        public const string InlineJobId = "inline";

        private readonly IAlertGate _gate;
        private readonly ExportFactory<IUtilityServices> _utility;
        private readonly ExportFactory<IJobScheduler> _jobs;

        public LogAlertHooks(IAlertGate gate, ExportFactory<IUtilityServices> utility, ExportFactory<IJobScheduler> jobs)
        {
            _gate = gate;
            _utility = utility;
            _jobs = jobs;
        }

        public void OnUsage(LogPayload usage)
        {
            // Log writes made while an alert is being sent are ignored, so a mail's own logging
            // cannot raise another alert.
            if (AlertScope.IsSending)
            {
                return;
            }
            var now = DateTime.UtcNow;
            // The gate loads and caches the performance thresholds; a load failure falls back to the built-in defaults.
            var thresholds = _gate.GetThresholds(() => _utility.Value.Communication.GetPerformanceThresholds(), now);
            var decision = _gate.EvaluateUsage(usage, thresholds, now);
            if (decision == null)
            {
                return;
            }
            // Parse cannot fail here, because EvaluateUsage already returned null for any
            // Performance value that TryParse rejects.
            var performance = TimeSpan.Parse(usage.Performance);
            var layer = usage.Layer;
            var component = usage.Component;
            var method = usage.Method;
            // Null frontend, address and user-agent values become empty strings before being
            // passed to the alert.
            var frontend = usage.Frontend ?? "";
            var remoteAddress = usage.RemoteAddress ?? "";
            var userAgent = usage.UserAgent ?? "";
            var time = usage.Time;
            var accountId = usage.AccountId;
            var proxyId = usage.ProxyId;
            var correlationId = usage.CorrelationId;
            var suppressed = decision.Suppressed;
            // The same call is given twice: as an expression for the scheduler to queue, and as a
            // delegate for the inline fallback.
            var jobId = Dispatch(
                c => c.SendMailAlert(layer, component, method, performance, frontend, remoteAddress, userAgent, time, accountId, proxyId, correlationId, suppressed),
                c => c.SendMailAlert(layer, component, method, performance, frontend, remoteAddress, userAgent, time, accountId, proxyId, correlationId, suppressed));
            _gate.RecordDispatch("performance", decision.Key, usage.CorrelationId, suppressed, jobId, now);
        }

        public void OnError(Exception exception, LogPayload context)
        {
            if (AlertScope.IsSending)
            {
                return;
            }
            var now = DateTime.UtcNow;
            var decision = _gate.EvaluateError(exception, now);
            if (decision == null)
            {
                return;
            }
            // The description includes the suppressed count and the gate's window.
            var description = AlertDescriptions.ForError(exception, context, decision.Suppressed, _gate.Window);
            var jobId = Dispatch(
                c => c.SendErrorAlert(description, context.CorrelationId),
                c => c.SendErrorAlert(description, context.CorrelationId));
            _gate.RecordDispatch("error", decision.Key, context.CorrelationId, decision.Suppressed, jobId, now);
        }

        // Job queue first; an inline send under an AlertScope when the enqueue fails — never dropped silently.
        private string Dispatch(Expression<Action<ICommunicationUtilityService>> job, Action<ICommunicationUtilityService> inline)
        {
            try
            {
                // A null id from the scheduler is also reported as InlineJobId, even though no
                // inline send happens in that case.
                return _jobs.Value.EnqueueImportant(job) ?? InlineJobId;
            }
            catch
            {
                // Entering with no argument marks the thread as sending and clears the ambient
                // correlation id. Logging during the inline send is therefore skipped by both
                // hooks.
                using (AlertScope.Enter())
                {
                    // If the inline send throws, the exception leaves Dispatch and the caller's
                    // RecordDispatch is skipped.
                    inline(_utility.Value.Communication);
                }
                return InlineJobId;
            }
        }
    }
}
