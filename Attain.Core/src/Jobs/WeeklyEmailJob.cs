/*
 * Recurring job that builds a weekly achievement summary email for each eligible account and then
 * sends administrators a run report. For each account it generates HTML, raises a summary event
 * with that content and runs the rules for the event; every account ends with a row status of
 * Empty, Failed or Generated and the matching report counter is incremented. Exceptions are caught
 * per account, so one failing account does not stop the loop, and the run report is still
 * attempted afterwards.
 */
using Attain.Contract.Configuration;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using System;
using System.Threading.Tasks;

namespace Attain.Core.Jobs
{
	[RecurringJob("job*ach-summary-report")]
	public class WeeklyEmailJob : RecurringJobBase
	{
		private readonly ICoreServices _coreServices;

		public WeeklyEmailJob(ICoreServices coreServices, Attain.Contract.Logging.ILog log, IRecurringJobProgressHandler progressHandler)
			: base(log, progressHandler)
		{
			_coreServices = coreServices ?? throw new ArgumentNullException(nameof(coreServices));
		}

		protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
		{
			progress.Update("info", "Starting weekly email generation...");
			var report = new AchSummaryReportModel { StartedAt = DateTime.UtcNow };

			// The scope setting is an integer; a value that ResolveScope cannot resolve is
			// reported as "unknown".
			int scopeValue = _coreServices.Settings.GetSetting<int>(x => x.AchSummaryUsersScope);
			report.ScopeValue = scopeValue;
			report.ScopeName = Utility.AchSummaryUtilityService.ResolveScope(scopeValue)?.ToString() ?? "unknown";

			var accounts = await _coreServices.AchSummary.GetAccountsForWeeklyEmailsAsync();
			report.AccountsFound = accounts.Count;
			progress.Update("info", $"Found {accounts.Count} accounts for weekly email.", accounts.Count);

			foreach (var acc in accounts)
			{
				var row = new AchSummaryReportAccountModel { AccId = acc.AccId, Login = acc.AccName, IndividualId = acc.IndividualId };
				// The row is added before the try, so an account that throws still appears in the
				// report.
				report.Accounts.Add(row);
				try
				{
					progress.Update("info", $"Building weekly email content from template for account #{acc.AccId} / individual #{acc.IndividualId}.", acc);
					var content = await _coreServices.AchSummary.GenerateAchSummaryHtmlAsync(acc);
					if (string.IsNullOrEmpty(content))
					{
						row.Status = "Empty";
						report.Empty++;
						progress.Update("info", $"No weekly email content for account #{acc.AccId} / individual #{acc.IndividualId}; skipped.", acc);
					}
					else
					{
						progress.Update("info", $"Content for account #{acc.AccId} / individual #{acc.IndividualId} generated. Length: {content.Length}.", acc);
						int? eventId = await _coreServices.Events.AchSummaryGeneratedAsync(acc, content);
						// A null event id is counted as Failed, and continue skips the rules check
						// for this account.
						if (!eventId.HasValue)
						{
							row.Status = "Failed";
							row.Error = "Weekly email event type is missing or inactive on this site.";
							report.Failed++;
							progress.Update("warning", $"Weekly email event for account #{acc.AccId} / individual #{acc.IndividualId} not created: the event type is missing or inactive on this site.", acc);
							continue;
						}
						progress.Update("info", $"Weekly email event #{eventId} for account #{acc.AccId} / individual #{acc.IndividualId} generated.", eventId);
						// The rules check on the new event is the step that the next message
						// reports as the send process.
						await _coreServices.Rules.CheckEventAsync(eventId);
						progress.Update("info", $"Send process for account #{acc.AccId} / individual #{acc.IndividualId} complete.", eventId);
						row.Status = "Generated";
						row.ContentLength = content.Length;
						row.EventId = eventId;
						report.Generated++;
					}
				}
				catch (Exception e)
				{
					row.Status = "Failed";
					row.Error = e.Message;
					report.Failed++;
					// Errors are logged only; no progress update is posted for the failed account.
					Log.Error(e, $"Error generating weekly email for account ID={acc.AccId}: {e.Message}");
				}
			}
			report.FinishedAt = DateTime.UtcNow;

			progress.Update("info", $"Completed: {report.Generated} emails generated, {report.Empty} with nothing to report, {report.Failed} failed.", report.Generated);
			// Sent after FinishedAt is set, so the report carries the full run time and final
			// counts.
			await SendReportAsync(report, progress);
		}

		/// <summary>
		/// Errors in raising or checking the report event are logged and not rethrown, so the job
		/// still completes.
		/// </summary>
		private async Task SendReportAsync(AchSummaryReportModel report, IRecurringJobProgressHandler? progress)
		{
			try
			{
				int? eventId = await _coreServices.Events.AchSummaryReportAsync(report);
				if (!eventId.HasValue)
				{
					// A null event id means no report event was created, so no rules check runs.
					progress.Update("warning", "Weekly email run report not sent: the ach-summary-report event type is missing or inactive on this site.");
					return;
				}
				await _coreServices.Rules.CheckEventAsync(eventId);
				progress.Update("info", $"Weekly email run report event #{eventId} registered for the administrators.", eventId);
			}
			catch (Exception e)
			{
				Log.Error(e, "Error sending the weekly email run report: " + e.Message);
			}
		}
	}
}
