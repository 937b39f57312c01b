/*
 * At startup, schedules each IRecurringJob registration that carries RecurringJobAttribute with
 * Hangfire. It uses the schedule and time zone of the active system job row whose InternalRef
 * equals the attribute's JobId. Rows are loaded once through a scoped DbContext that is disposed
 * afterward. A registration with no matching row has any existing Hangfire job of that id removed,
 * so a deactivated or unscheduled row stops the job on the next start.
 */
using Attain.Api.Configuration.Jobs;
using Attain.Contract.Configuration;
using Attain.Contract.Enums;
using Attain.Core;
using Attain.Storage;
using Attain.Storage.Entities;
using Hangfire;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Reflection;

namespace Attain.Api.Configuration;

public static class AttainJobsSchedulingExtensions
{
	public static WebApplication ScheduleRecurringJobs(this WebApplication app, IServiceCollection services)
	{
		ArgumentNullException.ThrowIfNull(services);

		using (var scope = app.Services.CreateScope())
		{
			var db = scope.ServiceProvider.GetRequiredService<AttainDbContext>();
			// A row with a null Schedule is filtered out here and is therefore treated the same as
			// a missing row.
			var systemJobs = db.Set<SYSJob>().Where(x => x.Type == JobType.System && x.Active && x.Schedule != null).ToList();

			var recurringJobManager = scope.ServiceProvider.GetRequiredService<IRecurringJobManager>();

			services
				.Where(s => s.ServiceType == typeof(IRecurringJob))
				.ToList()
				.ForEach(s =>
				{
					// When neither the descriptor nor an IAttainServiceDescriptor yields a type,
					// only the log line runs, and the null-conditional attribute lookup skips
					// scheduling.
					var type = s.ImplementationType ?? (s as IAttainServiceDescriptor)?.ImplementationType;
					System.WriteConsole.Info("Registered recurring job: " + type?.Name);

					var recurringAttr = type?.GetCustomAttribute<RecurringJobAttribute>();
					if (recurringAttr != null)
					{
						var jobId = recurringAttr.JobId;
						var dbJob = systemJobs.FirstOrDefault(sj => sj.InternalRef == jobId);
						if (dbJob == null)
						{
							System.WriteConsole.Warn($"No active system job found in the database for job ID '{jobId}'. " +
								$"Recurring job '{type?.Name}' will not be scheduled.");
							recurringJobManager.RemoveIfExists(jobId);
							// This return leaves only the lambda, so the remaining registrations
							// are still processed.
							return;
						}
						var (schedule, timeZone) = JobsService.GetScheduleWithTimeZone(dbJob);
						// The job targets the type's public instance ExecuteAsync. AddOrUpdate
						// replaces the cron and time zone of an existing job with the same id, and
						// a null time zone falls back to UTC.
						recurringJobManager.AddOrUpdate(
							jobId,
							new global::Hangfire.Common.Job(type, type.GetMethod("ExecuteAsync", BindingFlags.Instance | BindingFlags.Public)),
							schedule,
							new RecurringJobOptions { TimeZone = timeZone ?? TimeZoneInfo.Utc });
					}
				});
		}

		return app;
	}
}
