using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Core.Logging.Alerts;
using Attain.Storage.Logging;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;

namespace Attain.Core.Logging.Hangfire
{
	/// <summary>
	/// Backend that enqueues each event as a Hangfire job; the job writes it to the
	/// logging database.
	/// </summary>
	public sealed class HangfireLog : LogWriterBase
	{
		private readonly IBackgroundJobClient _jobs;

		public HangfireLog(ExportFactory<IAccountContextService> accountContext, IBackgroundJobClient jobs,
			ExportFactory<ILogAlertHooks> alertHooks)
			: base(accountContext, alertHooks)
		{
			_jobs = jobs;
		}

		protected override void Enqueue(LogPayload payload)
		{
			var json = JsonSerializer.Serialize(payload);
			_jobs.Enqueue<HangfireLogFlushJob>(job => job.Write(json));
		}
	}

	/// <summary>
	/// Hangfire job target: deserializes a queued event and saves it through the
	/// logging DbContext.
	/// </summary>
	public sealed class HangfireLogFlushJob
	{
		private readonly LogsDbContext _db;

		public HangfireLogFlushJob(LogsDbContext db) { _db = db; }

		[Queue("usagelogs")]
		public void Write(string json)
		{
			var payload = JsonSerializer.Deserialize<LogPayload>(json);
			if (payload == null) return;
			payload.AddTo(_db);
			_db.SaveChanges();
		}
	}
}
