using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Core.Logging.Alerts;
using Attain.Storage.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Logging;

/// <summary>
/// A log writer that persists directly to the LogsDbContext, one entry at a time.
/// </summary>
public sealed class DbLog : LogWriterBase
{
    private readonly LogsDbContext _db;

    public DbLog(LogsDbContext logsDb, ExportFactory<IAccountContextService> accountContext,
        ExportFactory<ILogAlertHooks> alertHooks)
        : base(accountContext, alertHooks)
    {
        _db = logsDb;
    }

    protected override void Enqueue(LogPayload payload)
    {
        payload.AddTo(_db);
        _db.SaveChanges();
    }
}
