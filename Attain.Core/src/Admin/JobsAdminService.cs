using System.Reflection;
using System.Linq.Expressions;
using Attain.Contract.Configuration;
using Attain.Contract.Enums;
using Attain.Contract.Logging;
using Attain.Contract.Models.Admin;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NCrontab;

namespace Attain.Core.Admin;

/// <summary>The system jobs — the recurring background jobs that keep Attain alive. The scheduling comes from code (which classes exist), the schedule and the on/off switch from the database, and a mirror setting keeps a job's toggle working on its own. Needs the site administration feature (<see cref="Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled"/>).</summary>
[ServiceExport(typeof(IJobsAdminService), typeof(IAdminService), DependencyScope.Scoped)]
public class JobsAdminService : AdminService, IJobsAdminService
{
	private readonly AttainDbContext _db;
	private readonly IJobScheduler _scheduler;

	public JobsAdminService(CoreDependencies coreDependencies, AttainDbContext db, IJobScheduler scheduler) : base(coreDependencies)
	{
		_db = db;
		_scheduler = scheduler;
	}

	/// <summary>Every system job — the rows that carry a schedule, merged with the implementations the server has in code.</summary>
	[LogBefore("list system jobs")]
	public async Task<IList<JobModel>> GetJobsAsync(CancellationToken cancellationToken)
	{
		Guard();
		return Reconcile(await SystemJobs().AsNoTracking().ToListAsync(cancellationToken), RegisteredJobs(), SchedulerStatus());
	}

	/// <summary>Change a job's schedule. The schedule is validated before it is saved, and then the jobs are scheduled again so the change takes effect right away.</summary>
	[LogBefore("update the schedule of system job #{id}")]
	public async Task<JobModel> UpdateScheduleAsync(int id, JobScheduleUpdateModel model, CancellationToken cancellationToken)
	{
		Guard();
		ArgumentNullException.ThrowIfNull(model);

		var (cron, timezone) = ValidateSchedule(model.Schedule, model.Timezone);
		var job = await FindAsync(id, cancellationToken);
		job.Schedule = cron;
		job.Timezone = timezone;
		await SaveAsync(job, cancellationToken);
		return await GetJobAsync(id, cancellationToken);
	}

	/// <summary>Switch a job on or off, and then schedule the jobs again so the change takes effect.</summary>
	[LogBefore("set system job #{id} active={active}")]
	public async Task<JobModel> SetActiveAsync(int id, bool active, CancellationToken cancellationToken)
	{
		Guard();
		var job = await FindAsync(id, cancellationToken);
		if (active)
		{
			ValidateSchedule(job.Schedule, job.Timezone);
		}
		job.Active = active;
		await SaveAsync(job, cancellationToken);
		return await GetJobAsync(id, cancellationToken);
	}

	/// <summary>Run a job now, as a background job started from its recurring job in the scheduler.</summary>
	[LogBefore("run system job #{id} now")]
	public async Task<JobRunResultModel> RunNowAsync(int id, CancellationToken cancellationToken)
	{
		Guard();
		var job = await FindAsync(id, cancellationToken);
		var internalRef = job.InternalRef ?? string.Empty;
		var backgroundJobId = _scheduler.RunRecurringJobNow(internalRef) ?? throw new AttainException($"No implementation is registered in code for the '{internalRef}' job; there is nothing to run.");
		Log.Info($"System job #{id} ('{internalRef}') enqueued for an immediate run as background job {backgroundJobId} by account #{AccountContext.Current?.Id ?? 0}.");
		return new JobRunResultModel { Id = job.Id, InternalRef = internalRef, BackgroundJobId = backgroundJobId };
	}

	/// <summary>Check a cron schedule — five fields — so the jobs can be scheduled with Hangfire later. A trailing time zone ('0 6 * * *|Europe/Brussels') is split off and validated too; if none is given, it stays empty and the server time zone is used.</summary>
	public static (string Schedule, string? Timezone) ValidateSchedule(string? schedule, string? timezone)
	{
		var cron = schedule?.Trim() ?? string.Empty;
		var zone = timezone?.Trim();

		// An old client might not know about the separate time zone, and then the time zone is in the schedule itself.
		if (string.IsNullOrEmpty(zone) && cron.Contains('|'))
		{
			var parts = cron.Split('|', 2);
			cron = parts[0].Trim();
			zone = parts[1].Trim();
		}

		if (cron.Length == 0 || CrontabSchedule.TryParse(cron) == null)
		{
			throw new AttainException($"'{schedule}' is not a valid cron schedule (minute hour day month day-of-week).");
		}

		if (string.IsNullOrEmpty(zone))
		{
			return (cron, null);
		}

		try
		{
			TimeZoneInfo.FindSystemTimeZoneById(zone);
		}
		catch (Exception e)
		{
			throw new AttainException($"'{zone}' is not a known time zone.", e);
		}
		return (cron, zone);
	}

	/// <summary>The jobs from the rows merged with what the server has registered in code, so a job that has no row, or code that has been removed, still shows up.</summary>
	public static IList<JobModel> Reconcile(IEnumerable<SYSJob> rows, IReadOnlyDictionary<string, string> registered, IEnumerable<RecurringJobStatusModel> status)
	{
		var statusByRef = status.Where(s => !string.IsNullOrEmpty(s.Id)).GroupBy(s => s.Id!, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
		var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		var models = new List<JobModel>();

		foreach (var row in rows)
		{
			var model = new JobModel
			{
				Id = row.Id,
				InternalRef = row.InternalRef ?? string.Empty,
				Title = row.Title ?? row.InternalRef ?? $"#{row.Id}",
				Schedule = row.Schedule,
				Timezone = row.Timezone,
				Active = row.Active,
				Type = row.Type,
				Configured = true
			};

			if (model.InternalRef.Length > 0)
			{
				seen.Add(model.InternalRef);
				if (registered.TryGetValue(model.InternalRef, out var implementation))
				{
					model.Registered = true;
					model.Implementation = implementation;
				}
				Apply(model, statusByRef);
			}

			models.Add(model);
		}

		foreach (var (internalRef, implementation) in registered.Where(r => !seen.Contains(r.Key)).OrderBy(r => r.Key, StringComparer.OrdinalIgnoreCase))
		{
			var model = new JobModel { Id = 0, InternalRef = internalRef, Title = implementation, Type = JobType.System, Registered = true, Implementation = implementation };
			Apply(model, statusByRef);
			models.Add(model);
		}

		return models.OrderBy(m => m.Title, StringComparer.OrdinalIgnoreCase).ToList();
	}

	/// <summary>The jobs the server has in code (one that is marked '[RecurringJob(@"job*…")]'), by their Hangfire name. Only the Attain assemblies that are already loaded are scanned; a job from an assembly that is not loaded shows up through its row only.</summary>
	public static IReadOnlyDictionary<string, string> RegisteredJobs()
	{
		var registered = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		var types = AppDomain.CurrentDomain.GetAssemblies()
			.Where(a => a.GetName().Name?.StartsWith("Attain", StringComparison.Ordinal) == true)
			.SelectMany<Assembly, Type?>(a =>
			{
				try
				{
					return a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					return e.Types.Where(t => t is not null).ToArray();
				}
				catch
				{
					return [];
				}
			});

		foreach (var type in types)
		{
			if (type is null || type.IsAbstract || !type.IsClass || !typeof(IRecurringJob).IsAssignableFrom(type))
				continue;

			var attribute = type.GetCustomAttribute<RecurringJobAttribute>();
			if (string.IsNullOrEmpty(attribute?.JobId))
				continue;

			registered.TryAdd(attribute.JobId, type.Name);
		}
		return registered;
	}

	/// <summary>The setting a job toggles: a toggle in the admin that also has a setting stands for that setting (the weekly emails are 'job*ach-summary-report', but switching the job off switches the emails off too).</summary>
	public static string MirrorSettingRef(string internalRef) => MirrorRefs.GetValueOrDefault(internalRef, internalRef);

	public static string MirrorSettingValue(SYSJob job) => job.Active
		? string.IsNullOrEmpty(job.Timezone) ? job.Schedule ?? string.Empty : $"{job.Schedule}|{job.Timezone}"
		: string.Empty;

	private static void Apply(JobModel model, IReadOnlyDictionary<string, RecurringJobStatusModel> statusByRef)
	{
		if (!statusByRef.TryGetValue(model.InternalRef, out var status))
			return;

		model.Scheduled = true;
		model.NextRun = status.NextExecution;
		model.LastRun = status.LastExecution;
		model.LastState = status.LastJobState;
		model.LastJobId = status.LastJobId;
		model.Error = status.Error;
	}

	private IQueryable<SYSJob> SystemJobs() => _db.Set<SYSJob>().Where(j => j.Type == JobType.System);

	private async Task<SYSJob> FindAsync(int id, CancellationToken cancellationToken)
		=> await SystemJobs().FirstOrDefaultAsync(j => j.Id == id, cancellationToken) ?? throw new AttainException($"System job #{id} was not found.");

	private async Task<JobModel> GetJobAsync(int id, CancellationToken cancellationToken)
		=> (await GetJobsAsync(cancellationToken)).First(j => j.Id == id);

	/// <summary>Save the row and then schedule the jobs again. A job toggle that also has a setting is mirrored into that setting, so the settings screen stays the same.</summary>
	private async Task SaveAsync(SYSJob job, CancellationToken cancellationToken)
	{
		await _db.SaveChangesAsync(cancellationToken);
		await MirrorAsync(job, cancellationToken);
		await Jobs.ScheduleSystemJobsAsync();
	}

	private async Task MirrorAsync(SYSJob job, CancellationToken cancellationToken)
	{
		if (string.IsNullOrEmpty(job.InternalRef))
		{
			return;
		}

		var settingRef = MirrorSettingRef(job.InternalRef);
		var setting = await _db.Set<REFSetting>().FirstOrDefaultAsync(s => s.InternalRef == settingRef, cancellationToken);
		if (setting is null)
		{
			return;
		}

		setting.Value = MirrorSettingValue(job);
		await _db.SaveChangesAsync(cancellationToken);
		try
		{
			Cache.Evict(settingRef);
		}
		catch
		{
			// The cache is a convenience; a failed eviction does not undo the saved setting.
		}
	}

	/// <summary>The planned executions from the scheduler, or none if the job services are not registered (a platform without databases or Hangfire).</summary>
	private IList<RecurringJobStatusModel> SchedulerStatus()
	{
		try
		{
			return _scheduler.GetRecurringJobs();
		}
		catch (Exception e)
		{
			Log.Warning("Cannot read the recurring job status from the scheduler: " + e.Message);
			return new List<RecurringJobStatusModel>();
		}
	}

	private void Guard() => AccountContext.Service.ValidateFeature((int)FeatureType.SiteAdministrationEnabled);

	/// <summary>A job toggle that also has a setting: the job's ref → the setting's ref.</summary>
	private static readonly IReadOnlyDictionary<string, string> MirrorRefs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
	{
		["job*ach-summary-report"] = "job*weekly-emails"
	};
}
