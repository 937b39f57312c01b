using System;
using Attain.Storage.Logging.Entities;
using Attain.Storage.Logging;

namespace Attain.Core.Logging;

/// <summary>
/// One queued log row, carrying the AccountId/ProxyId (stamped host-side at enqueue, while the
/// request context is still alive) into the flush task, which runs in a scope with no request
/// attached. Carrying them here preserves per-account attribution after the request is gone.
/// </summary>
public class LogPayload
{
    public LogPayloadKind Kind { get; set; }

    public string Level { get; set; }

    public string Message { get; set; }
    public int Layer { get; set; }
    public string Component { get; set; }
    public string Method { get; set; }
    public string Params { get; set; }
    public string Performance { get; set; }
    public string Frontend { get; set; }

    // Per-request context, captured on the request thread and carried here because the flush
    // task runs with no request attached.
    public string RemoteAddress { get; set; }
    public string UserAgent { get; set; }

    public DateTime Time { get; set; }
    public int? AccountId { get; set; }
    public int? ProxyId { get; set; }

    public Guid? CorrelationId { get; set; }

    /// <summary>
    /// Dispatches to one of the two LogsDbContext row shapes (usage traces vs level-tagged log
    /// rows) and adds it. The caller is responsible for SaveChanges; that's how the live flush
    /// does it and what keeps an isolated-retry consistent with it.
    /// </summary>
    public void AddTo(LogsDbContext db)
    {
        if (Kind == LogPayloadKind.Usage)
        {
            db.Set<SYSApiUsage>().Add(new SYSApiUsage
            {
                RemoteAddress = RemoteAddress,
                UserAgent = UserAgent,
                Layer = Layer,
                Component = Component,
                Method = Method,
                Params = Params,
                Performance = Performance,
                Frontend = Frontend,
                Time = Time,
                AccountId = AccountId,
                ProxyId = ProxyId,
                CorrelationId = CorrelationId
            });
        }
        else
        {
            db.Set<SYSApiLog>().Add(new SYSApiLog
            {
                RemoteAddress = RemoteAddress,
                UserAgent = UserAgent,
                Level = Level,
                Message = Message,
                Frontend = Frontend,
                Time = Time,
                AccountId = AccountId,
                ProxyId = ProxyId,
                CorrelationId = CorrelationId
            });
        }
    }
}
