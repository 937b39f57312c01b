/*
 * Builds the notification tiles shown to the current individual by merging grouped stored alerts
 * for the current account with computed tiles for overdue achievements, overdue indicators and
 * pending approvals. It also keeps per-account dismissed, read and flagged state, registers and
 * purges push devices, and sends SMTP email with up to three attempts. The Update*ByIndividual
 * methods recompute id lists, evict the cache key "notifications-for-ind-{id}" and upsert one
 * SYSNotification count row per individual and internal ref. GetListForIndividualInternal caches
 * their results under that same key. Dismissals and count changes push refreshes to the devices of
 * the affected accounts, and each async wrapper runs its synchronous twin and returns a completed
 * task.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Core.Logging.Alerts;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Attain.Core.Utility;

 /// <summary>
/// Utility functions related to notifications (send email, emaill templates, etc).
/// </summary>
[Attain.Core.Contract.Configuration.ServiceFilterAttribute]
[ServiceExport(typeof(INotificationsUtilityService), typeof(IUtilityService))]
public class NotificationsUtilityService : UtilityService, INotificationsUtilityService
{

	/// <summary>
	/// Attain settings
	/// </summary>
	private ExportFactory<IAttainSettingsProvider> _attainSettingsProviderFactory;

	/// <summary>
	/// Attain settings
	/// </summary>
	private AttainSettings AttainSettings => _attainSettingsProviderFactory.Value.Get();

	/// <summary>
	/// Map between the notification internal ref and the alert tile template
	/// </summary>
	public static Dictionary<string, string> AlertTileTemplates = new Dictionary<string, string>() {
			{ NotificationConst.AchEndDatesOverdue, "You have {n} overdue achievement{s}" },
			{ NotificationConst.AchIndicatorsOverdue, "You have {n} overdue indicator{s}" },
			{ NotificationConst.PendingApprovals, "You have {n} approval{s} pending" },
			{ NotificationConst.AchCreated, "You have {n} new achievement{s}" },
			{ NotificationConst.AchUpdated, "Achievement recently updated {n} times{s}" },
			{ NotificationConst.NoteAdded, "There are {n} new note{s}" },
			{ NotificationConst.NoteUpdated, "There are {n} updated note{s}" },
	};

	/// <summary>
	/// Map between the notification internal ref and the tile template
	/// </summary>
	public static Dictionary<string, string> NotificationTileTemplates = new Dictionary<string, string>() {
			{ NotificationConst.AchEndDatesOverdue, "You have {n} overdue achievement{s}" },
			{ NotificationConst.AchIndicatorsOverdue, "You have {n} overdue indicator{s}" },
			{ NotificationConst.PendingApprovals, "You have {n} approval{s} pending" },
			{ NotificationConst.AchCreated, "You have {n} new achievement{s}" },
			{ NotificationConst.AchUpdated, "You have {n} new achievement update{s}" },
			{ NotificationConst.NoteAdded, "You have {n} new note{s}" },
			{ NotificationConst.NoteUpdated, "You have {n} updated note{s}" },
	};

	/// <summary>
	/// Map between the notification internal ref and the notification category
	/// </summary>
	public static Dictionary<string, string> NotificationTileCategories = new Dictionary<string, string>() {
			{ NotificationConst.AchEndDatesOverdue, "Achievements" },
			{ NotificationConst.AchIndicatorsOverdue, "Indicators" },
			{ NotificationConst.PendingApprovals, "Approvals" },
			{ NotificationConst.AchCreated, "Achievements Created" },
			{ NotificationConst.AchUpdated, "Achievements Updated" },
			{ NotificationConst.NoteAdded, "Notes Created" },
			{ NotificationConst.NoteUpdated, "Notes Updated" },
	};

	/// <summary>
	/// Map between the notification internal ref and the associated favorite new layout
	/// </summary>
	public static Dictionary<string, string> NotificationTileFavorites = new Dictionary<string, string>() {
			{ NotificationConst.AchEndDatesOverdue, "v2/Achievements/List/21" },
			{ NotificationConst.AchIndicatorsOverdue, "v2/Achievements/List/22" },
			{ NotificationConst.PendingApprovals, "v2/Achievements/List/24" },
	};

	/// <summary>
	/// Only stores the settings factory; AttainSettings calls Get() on the factory's value on every
	/// access, so each use reads the settings again.
	/// </summary>
	public NotificationsUtilityService(CoreDependencies coreDependencies, ExportFactory<IAttainSettingsProvider> attainSettingsProviderFactory)
		: base(coreDependencies)
	{
		_attainSettingsProviderFactory = attainSettingsProviderFactory;
	}

	/// <summary>
	/// Get the notification tiles shown for current individual
	/// </summary>
	public async Task<ICollection<NotificationTileModel>> GetListForCurrentIndividualAsync()
	{
		// The synchronous method runs on the caller's thread before the await, so the returned
		// task is already complete; any exception still surfaces through the task because this is
		// an async method.
		return await Task<ICollection<NotificationTileModel>>.FromResult(GetListForCurrentIndividual());
	}

	/// <summary>
	/// Mark a notification as to be dismissed.
	/// The action is done in the context of the current account.
	/// </summary>
	public async Task<bool> SetDismissedAsync(NotificationTileModel notification)
	{
		// Same completed-task pattern as the list wrapper; the boolean comes straight from
		// SetDismissed.
		return await Task<bool>.FromResult(SetDismissed(notification));
	}

	/// <summary>
	/// Toggle the read state for a notification.
	/// The action is done in the context of the current account.
	/// </summary>
	public async Task<bool> SetReadAsync(NotificationTileModel notification)
	{
		// Wraps SetRead; false means the tile had no Id or the current account has no link row for
		// it.
		return await Task<bool>.FromResult(SetRead(notification));
	}

	/// <summary>
	/// Toggle the flag state for a notification.
	/// The action is done in the context of the current account.
	/// </summary>
	public async Task<bool> SetFlaggedAsync(NotificationTileModel notification)
	{
		// Wraps SetFlagged with the same false cases as SetRead.
		return await Task<bool>.FromResult(SetFlagged(notification));
	}

	/// <summary>
	/// Delete all notifications.
	/// Mark as dismissed all the notifications associated to the current account.
	/// </summary>
	public async Task<int> ClearAllNotificationsAsync()
	{
		// Wraps ClearAllNotifications; the count is the number of link rows touched for the
		// account.
		return await Task<int>.FromResult(ClearAllNotifications());
	}

	/// <summary>
	/// Associate a device with the current account, so AT can make push notifications.
	/// If the same account already has the same device type registered, the pre-existing device is updated in the database.
	/// The action is done in the context of the current account.
	/// </summary>
	public async Task RegisterDeviceAsync(string token, DeviceType deviceType)
	{
		// An ArgumentException raised for a null or oversized token is captured in the returned
		// task rather than thrown at the call site.
		RegisterDevice(token, deviceType);

		// return async
		await Task.FromResult(0);
	}

	/// <summary>
	/// Delete from the database any expired device, older than the provided timespan formatted in days.
	/// </summary>
	public async Task CleanupExpiredDevicesAsync(int deviceTimespanDays)
	{
		// Runs the purge synchronously; the awaited FromResult only gives the method an async
		// shape.
		CleanupExpiredDevices(deviceTimespanDays);

		// return async
		await Task.FromResult(0);
	}

	/// <summary>
	/// Delete the specified device from the database.
	/// </summary>
	[Attain.Core.Contract.Aspects.LogBefore("removes expired device token: '{deviceToken}'")]
	public async Task CleanupExpiredDeviceAsync(string deviceToken)
	{
		// Removes every device row carrying this token, together with its account links.
		CleanupExpiredDevice(deviceToken);

		// return async
		await Task.FromResult(0);
	}

	/// <summary>
	/// Parses each item's Data JSON and reads NoteId, with a missing or null NoteId mapped to 0,
	/// then counts distinct values. Example: NoteIds 5, 5, 7 and one item without NoteId give {5,
	/// 7, 0}, so the count is 3.
	/// </summary>
	private int CountGroupByNoteId(List<NotificationTileModel> items)
	{
		return items.Select(i =>
		{
			dynamic data = JsonConvert.DeserializeObject(i.Data);
			return data.NoteId != null ? (int)data.NoteId : 0;
		}).Distinct().Count();
	}

	/// <summary>
	/// Returns grouped stored-alert tiles first, then the computed per-individual tiles, and drops
	/// the indicators-overdue ref when the account lacks the IndicatorsEnabled feature.
	/// </summary>
	[Attain.Core.Contract.Aspects.LogBefore("list of notifications for currently active individual")]
	public ICollection<NotificationTileModel> GetListForCurrentIndividual()
	{
		var acc = AccountContext.Current;

		// Uses the account's own individual id when it is positive; otherwise a proxy falls back
		// to its non-proxy account's individual, and anything else gets 0. Example: a proxy with
		// IndividualId 0 whose non-proxy account has individual 42 resolves to 42.
		var indId = acc.IndividualId > 0 ? acc.IndividualId : (acc.IsProxy ? acc.NonProxyAccount.IndividualId : 0);

		// An id of zero or less skips the cached computation entirely and contributes no computed
		// tiles.
		var flatList = indId <= 0 ? new List<NotificationTileModel>() : GetListForIndividualInternal(indId);

		// This setting selects between the two favorite/layout id sets in
		// GetNotificationTileAction for the grouped tiles.
		var newSecurity = Db.Set<REFSetting>().GetSetting<bool>(x => x.NewSecurity);
		var grouped = new List<NotificationTileModel>();

		{
			// Stored alerts are read only when AchAlertsEnabled is set; rows are kept only if the
			// account link is neither dismissed nor hidden and the notification itself is not
			// hidden.
			var achAlertsEnabled = Db.Set<REFSetting>().GetSetting<bool>(x => x.AchAlertsEnabled);
			var alerts = achAlertsEnabled
				? Db.Set<CORAccountToNotification>()
					.Where(x => x.AccountId == acc.Id && !x.Dismissed && !x.Hidden && !x.Notification.Hidden)
					.Select(x => x.Notification)
					.Select(x => new NotificationTileModel
					{
						Id = x.Id,
						InternalRef = x.InternalRef,
						OccurredAt = x.OccuredAt,
						AchId = x.AchId,
						Data = x.Data,
					})
					.ToList()
				: new List<NotificationTileModel>();

			if (alerts?.Count > 0)
			{
				// One group per internal ref: items are ordered newest first, and the group date
				// is the newest OccurredAt, so the tile sorts by its latest event.
				var groupedTmplData = alerts.GroupBy(x => x.InternalRef).Select(g => new
				{
					InternalRef = g.Key,
					Items = g.OrderByDescending(n => n.OccurredAt).ToList(),
					Date = g.OrderByDescending(n => n.OccurredAt).First().OccurredAt
				}).ToList();

				if (groupedTmplData.Any())
				{
					foreach (var item in groupedTmplData)
					{
						// A grouped tile has no Id, and its Data holds only template, category and
						// count; the individual alerts travel in Items.
						var tileModel = new NotificationTileModel
						{
							InternalRef = item.InternalRef,
							OccurredAt = item.Date,
							Grouped = true,
							Items = item.Items,
						};

						// set the action
						var action = GetNotificationTileAction(item.InternalRef, newSecurity);
						// Refs missing from the template or category maps serialise a null
						// template or category instead of failing.
						var template = NotificationTileTemplates.ContainsKey(item.InternalRef) ? NotificationTileTemplates[item.InternalRef] : null;
						var category = NotificationTileCategories.ContainsKey(item.InternalRef) ? NotificationTileCategories[item.InternalRef] : null;
						tileModel.Action = action;
						// The count depends on the ref: AchUpdated counts distinct achievements,
						// NoteAdded and NoteUpdated count distinct NoteIds, and all others count
						// items. Example: three AchUpdated alerts for achievements 10, 10 and 11
						// give a count of 2.
						tileModel.Data = JsonConvert.SerializeObject(new
						{
							template,
							category,
							count = item.InternalRef ==  NotificationConst.AchUpdated ? item.Items.GroupBy(x => x.AchId).Count() :
								(item.InternalRef == NotificationConst.NoteAdded || item.InternalRef == NotificationConst.NoteUpdated ? CountGroupByNoteId(item.Items) : item.Items.Count)
						});

						grouped.Add(tileModel);
					}
				}
			}
		}

		// Concatenation order puts grouped stored alerts ahead of the computed overdue and
		// approval tiles.
		var tmp = grouped.Concat(flatList);

		// The feature filter applies to both sources, so no indicators-overdue tile survives
		// without the feature.
		if (!AccountContext.Service.HasFeature((int)FeatureType.IndicatorsEnabled))
			tmp = tmp.Where(x => x.InternalRef != NotificationConst.AchIndicatorsOverdue);

		return tmp.ToList();
	}

	/// <summary>
	/// Get achievement alert tile for an individual.
	/// </summary>
	private ICollection<NotificationTileModel> GetListForIndividualInternal(int individualId)
	{
		// On a cache miss, the three Update* calls run with push disabled; they persist the
		// SYSNotification counts and return id lists: achievement ids for end dates and approvals,
		// and indicator ids for indicators. Those Update* methods evict this same key whenever
		// they run.
		var record = Cache.Get($"notifications-for-ind-{individualId}", () =>
			new Dictionary<string, List<int>>
			{
				{ NotificationConst.AchEndDatesOverdue, Utility.Notifications.UpdateAchEndDatesOverdueNotificationByIndividual(individualId, false) },
				{ NotificationConst.AchIndicatorsOverdue, Utility.Notifications.UpdateAchIndicatorsOverdueNotificationByIndividual(individualId, false) },
				{ NotificationConst.PendingApprovals, Utility.Notifications.UpdatePendingApprovalNotificationByIndividual(individualId, false) },
			}
		);

		// computes the things which depend the account settings
		var newSecurity = Db.Set<REFSetting>().GetSetting<bool>(x => x.NewSecurity);

		// Collects at most one summary tile per key, in the order the dictionary returns its keys.
		var list = new List<NotificationTileModel>();

		// The cached dictionary has exactly the three keys built above; any other key reaches the
		// final else and throws.
		foreach (var key in record.Keys)
		{
			List<NotificationTileModel> alerts = null;
			string data = null;
			// Count, summary JSON and per-item tiles are reset for each key; a key whose count
			// stays 0 adds nothing.
			int count = 0;

			if (key == NotificationConst.AchEndDatesOverdue)
			{
				// Status is included because its Color goes into each tile; ids that no longer
				// match an achievement simply drop out, so count may be lower than the cached id
				// list.
				var achieves = Db.Set<CORAch>().Include(x => x.Status).Where(x => record[key].Contains(x.Id)).ToList();
				count = achieves.Count;

				var data2 = achieves.Select(ach => new
				{
					AchId = ach.Id,
					Title = ach.Title,
					StatusColor = ach.Status.Color,
					EndDate = ach.EndDate,
					OccurredAt = ach.ModifiedAt
				}).ToList();

				// The summary Data carries the count, a display template and the per-achievement
				// rows; E2M.NotificationToTileModel receives it as the tile's data string.
				data = JsonConvert.SerializeObject(new
				{
					count,
					template = "You have {n} overdue achievement{s}",
					data = data2
				});

				if (data2.Count > 0)
				{
					// OccurredAt is the day after the end date, when the achievement first counted
					// as overdue; with no end date it falls back to ModifiedAt. Example: an end
					// date on the 10th gives the 11th.
					alerts = data2.Select(i => new NotificationTileModel
					{
						AchId = i.AchId,
						Dismissed = false,
						Action = GetNotificationTileAction(NotificationConst.AchEndDatesOverdue, true),
						InternalRef = NotificationConst.AchEndDatesOverdue,
						Data = JsonConvert.SerializeObject(new
						{
							id = i.AchId,
							title = i.Title + " is overdue",
							dashboardTitle = i.Title,
							statusColor = i.StatusColor,
							endDate = i.EndDate,
						}),
						OccurredAt = i.EndDate == null ? i.OccurredAt : ((DateTime)i.EndDate).AddDays(1),
					}).ToList();
				}
			}
			else if (key == NotificationConst.PendingApprovals)
			{
				// ItemType is loaded because the agreement-with-note check below reads
				// ItemType.ReqAgreeNote.
				var achieves = Db.Set<CORAch>().Include(x => x.Status).Include(x => x.ItemType).Where(x => record[key].Contains(x.Id)).ToList();
				count = achieves.Count;

				// This projection runs in memory after ToList, so the history query and
				// ToItemModelLight2 run once per achievement.
				var data2 = achieves.Select(ach => new
				{
					AchId = ach.Id,
					Title = ach.Title,
					StatusColor = ach.Status.Color,
					PendingApprovalCount = ach.PendingAgreeCount,
					AgreeCount = ach.AgreeCount,
					OccurredAt = ach.ModifiedAt,

					PendingApprovalSince = Db.Set<CORAchHistory>()
						.Where(x => x.Id == ach.Id && x.AgreeCount == ach.AgreeCount && x.Agree == false).ToList()
							.GroupBy(x => x.PendingAgreeCount).Select(g => g.OrderBy(e => e.ModifiedAt).First())
					.OrderByDescending(x => x.PendingAgreeCount).FirstOrDefault()?.ModifiedAt ?? DateTime.UtcNow,
					Ach = ach.ToItemModelLight2(Db, null)
				}).ToList();

				// Listing has a side effect here: each pending achievement whose status and item
				// type both require an agreement note is passed to ProcessPendingAgreementWithNote
				// before the tiles are serialised.
				foreach (var i in data2.Where(x => x.Ach.Agreement.Pending == true && x.Ach.Status.ReqAgreeNote == true && x.Ach.ItemType.ReqAgreeNote == true))
				{
					Utility.Achievements.ProcessPendingAgreementWithNote(i.Ach);
				}

				// Unlike the other keys, the summary includes the full light item model for each
				// achievement, because data2 carries it in Ach.
				data = JsonConvert.SerializeObject(new
				{
					count,
					template = "You have {n} approval{s} pending",
					data = data2
				});

				if (data2.Count > 0)
				{
					// The per-item OccurredAt is the start of the current pending cycle computed
					// above, not the achievement's modification time.
					alerts = data2.Select(i => new NotificationTileModel
					{
						AchId = i.AchId,
						Dismissed = false,
						Action = GetNotificationTileAction(NotificationConst.PendingApprovals, true),
						InternalRef = NotificationConst.PendingApprovals,
						Data = JsonConvert.SerializeObject(new
						{
							id = i.AchId,
							title = i.Title + " is pending approval",
							dashboardTitle = i.Title,
							statusColor = i.StatusColor,
							pendingApprovalCount = i.PendingApprovalCount,
							ach = i.Ach
						}),
						OccurredAt = i.PendingApprovalSince
					}).ToList();
				}
			}
			else if (key == NotificationConst.AchIndicatorsOverdue)
			{
				// The include chain loads each indicator's achievement links, so the achievement
				// id and title can be taken from the first link.
				var indicators = Db.Set<AchIndicator>().Include(x => x.AchToIndicator).ThenInclude(x => x.Ach).Where(x => record[key].Contains(x.Id)).ToList();

				count = indicators.Count;

				// Only the first linked achievement is used; an indicator without links gets a
				// null AchId, AchTitle and AchOccurredAt.
				var data2 = indicators.Select(inc => new
				{
					IndicatorId = inc.Id,
					Title = inc.Title,
					DueDate = inc.DueDate,

					AchId = inc.AchToIndicator.FirstOrDefault()?.AchId,
					AchTitle = inc.AchToIndicator.FirstOrDefault()?.Ach.Title,
					AchOccurredAt = inc.AchToIndicator.FirstOrDefault()?.Ach.ModifiedAt
				}).ToList();

				data = JsonConvert.SerializeObject(new
				{
					count,
					template = "You have {n} overdue indicator{s}",
					data = data2
				});

				if (data2.Count > 0)
				{
					// The title is built from the due date in "MMM d" format, for example "Mar 5
					// Indicator in Plan is overdue", and OccurredAt is the day after the due date.
					alerts = data2.Select(i => new NotificationTileModel
					{
						AchId = i.AchId,
						Dismissed = false,
						Action = GetNotificationTileAction(NotificationConst.AchIndicatorsOverdue, true),
						InternalRef = NotificationConst.AchIndicatorsOverdue,
						Data = JsonConvert.SerializeObject(new
						{
							achid = i.AchId,
							indid = i.IndicatorId,
							duedate = i.DueDate,
							title = i.DueDate.ToString("MMM d") + " Indicator in " + i.AchTitle + " is overdue",
							indicatorTitle = i.Title,
							achTitle = i.AchTitle
						}),
						OccurredAt = i.DueDate.AddDays(1),
					}).ToList();
				}
			}
			else
				// prevention against future code updates. no need for localization
				throw new Exception("GetListForIndividualInternal -- unhandled NotificationConst");

			// When count is positive, data2 had the same rows, so alerts is non-null here.
			if (count > 0)
			{
				// The summary tile takes the newest per-item date, so a tile whose latest item
				// went overdue most recently sorts first.
				var occurredAt = alerts.OrderByDescending(x => x.OccurredAt).FirstOrDefault()?.OccurredAt ?? DateTime.UtcNow;
				// The three false arguments go to E2M.NotificationToTileModel together with the
				// per-item tiles; no Id is set on these computed tiles.
				list.Add(E2M.NotificationToTileModel(key, occurredAt, newSecurity, data, false, false, false, alerts));
			}
		}

		return list;
	}

	/// <summary>
	/// Notify dismissal event, push notifications if any device is found for the target account.
	/// </summary>
	private void NotifyDismissed(AccountContextModel acc, int? achId = null)
	{
		// push badge refreshes to target account together with log
		List<int> targetIds = new List<int>();
		// The acting individual comes first, with the non-proxy account's individual as fallback;
		// 0 is kept here and filtered out below.
		targetIds.Add(acc.IndividualId > 0 ? acc.IndividualId : acc.NonProxyAccount?.IndividualId ?? 0);
		// Only an explicit positive achievement id adds the individuals linked through
		// AchToIndExplicit; the calls in this file pass none.
		if (achId != null && achId > 0) // id-specific
		{
			var individualsEffected = Db.Set<CORAch>().Where(x => x.Id == achId).SelectMany(x => x.AchToIndExplicit).Select(x => x.IndId).ToList();
			targetIds.AddRange(individualsEffected);
		}

		// Distinct stops an individual who is both the actor and linked to the achievement from
		// being pushed twice.
		foreach (var indId in targetIds.Where(id => id > 0).Distinct())
		{
			Utility.Notifications.PushDeviceNotifications(indId);
		}
	}

	/// <summary>
	/// Mark a notification as to be dismissed.
	/// The action is done in the context of the current account.
	/// </summary>
	public bool SetDismissed(NotificationTileModel notification)
	{
		// Three dismissal paths follow: by link Id, by overdue or approval ref with the
		// achievement id taken from Data, or by an "AchId" key inside Data; anything else returns
		// false.
		if (notification == null)
			throw new ArgumentNullException(nameof(notification));

		Log.Info("Requested setting a notification to dismissed.");

		// Timing covers the whole request and is traced on every return path, including the false
		// result.
		var sw = new Stopwatch();
		sw.Start();

		var acc = AccountContext.Current;

		// A tile with an Id dismisses only the current account's link row; if no row exists,
		// control falls through to the false result at the end.
		if (notification.Id != null)
		{
			// simple case

			var item = Db.Set<CORAccountToNotification>().FirstOrDefault(n => n.NotificationId == notification.Id
				&& n.AccountId == acc.Id);

			if (item is not null)
			{
				item.Dismissed = true;
				// The save happens before the push so devices refresh against the dismissed state.
				Db.SaveChanges();

				NotifyDismissed(acc);
				sw.Stop();
				Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
				return true;
			}
		}
		else if (new string[] {
			NotificationConst.AchEndDatesOverdue,
			NotificationConst.AchIndicatorsOverdue,
			NotificationConst.PendingApprovals }.Contains(notification.InternalRef))
		{
			// special case: overdue alert for target account
			// find record and remove the specified individual from notification items list

			var data = (JObject)JsonConvert.DeserializeObject(notification.Data);
			// The achievement id is read case-insensitively as "AchId", otherwise as "id"; the
			// per-item tiles above store it as "id" for end dates and approvals and as "achid" for
			// indicators.
			var achId = (int?)(data.GetValue("AchId", StringComparison.OrdinalIgnoreCase) ?? data.GetValue("id"));

			// match and upsert by ach id and internal ref
			var alert2 = Db.Set<SYSNotify>().FirstOrDefault(x => x.AchId == achId && x.InternalRef == notification.InternalRef);
			if (alert2 == null)
			{
				alert2 = new SYSNotify
				{
					AchId = achId,
					InternalRef = notification.InternalRef,
					Data = notification.Data,
					OccuredAt = notification.OccurredAt,
				};
				Db.Set<SYSNotify>().Add(alert2);
			}

			// A new row is saved first so its database Id exists before the account link is looked
			// up by NotificationId.
			if (alert2.Id == 0)
				Db.SaveChanges();

			// The account's link is created if missing and then marked dismissed, making the
			// dismissal specific to this account.
			var recordIndividual = Db.Set<CORAccountToNotification>().FirstOrDefault(n => n.NotificationId == alert2.Id && n.AccountId == acc.Id);
			if (recordIndividual == null)
			{
				recordIndividual = new CORAccountToNotification
				{
					AccountId = acc.Id,
					Notification = alert2,
				};
				Db.Set<CORAccountToNotification>().Add(recordIndividual);
			}
			recordIndividual.Dismissed = true;

			Db.SaveChanges();

			NotifyDismissed(acc);
			sw.Stop();
			Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
			return true;
		}
		else if (!string.IsNullOrEmpty(notification.Data))
		{
			// special case: overdue alert for target account
			// find entry by internal ref (nuance: ach id is inside the data field)
			var data = JsonConvert.DeserializeObject(notification.Data);
			// Here ContainsKey is case-sensitive, so only Data with an exact "AchId" key is
			// handled; other JSON falls through to false.
			if ((data as JObject)?.ContainsKey("AchId") == true)
			{
				var achId = (int)(data as dynamic)["AchId"];
				// Every link of this account with the same ref and achievement is dismissed, not
				// just one.
				var items = Db.Set<CORAccountToNotification>().Where(n => n.Notification.InternalRef == notification.InternalRef && n.AccountId == acc.Id && n.Notification.AchId == achId);
				foreach (var item in items)
				{
					item.Dismissed = true;
				}
				Db.SaveChanges();

				NotifyDismissed(acc);
				sw.Stop();
				Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
				return true;
			}
		}

		// Reached when the Id lookup found nothing or the Data carried no usable key.
		sw.Stop();
		Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
		return false;
	}

	/// <summary>
	/// Toggle the read state for a notification.
	/// The action is done in the context of the current account.
	/// </summary>
	public bool SetRead(NotificationTileModel notification)
	{
		if (notification == null)
			throw new ArgumentNullException(nameof(notification));

		// Tiles without an Id, which includes grouped and computed tiles, cannot change read
		// state; they return false before any logging or timing.
		if (notification.Id == null)
			return false;

		Log.Info("Requested toggling the notification read state.");

		var sw = new Stopwatch();
		sw.Start();

		var acc = AccountContext.Current;

		var item = Db.Set<CORAccountToNotification>().FirstOrDefault(n => n.NotificationId == notification.Id
			&& n.AccountId == acc.Id);
		if (item != null)
		{
			// This flips the stored value, so two calls restore the original state; the client's
			// view of the state is not consulted.
			item.Read = !item.Read;
			Db.SaveChanges();
			sw.Stop();
			Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
			return true;
		}

		sw.Stop();
		Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
		return false;
	}

	/// <summary>
	/// Toggle the flag state for a notification.
	/// The action is done in the context of the current account.
	/// </summary>
	public bool SetFlagged(NotificationTileModel notification)
	{
		if (notification == null)
			throw new ArgumentNullException(nameof(notification));

		// Same rule as SetRead: only stored links with an Id can be flagged.
		if (notification.Id == null)
			return false;

		Log.Info("Requested toggling the notification flag state.");

		var sw = new Stopwatch();
		sw.Start();

		var acc = AccountContext.Current;

		var item = Db.Set<CORAccountToNotification>().FirstOrDefault(n => n.NotificationId == notification.Id
			&& n.AccountId == acc.Id);
		if (item != null)
		{
			// Toggles like SetRead; no push refresh follows, unlike dismissal.
			item.Flagged = !item.Flagged;
			Db.SaveChanges();
			sw.Stop();
			Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
			return true;
		}

		sw.Stop();
		Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
		return false;
	}

	/// <summary>
	/// Delete all notifications.
	/// Mark as dismissed all notifications associated to the current account.
	/// </summary>
	public int ClearAllNotifications()
	{
		var acc = AccountContext.Current;

		Log.Info($"Requested to clear all the notifications for account name={acc.Name}, id={acc.Id}.");

		var sw = new Stopwatch();
		sw.Start();

		// All of the account's link rows are loaded, including ones already dismissed, so the
		// returned count includes them. Example: 3 rows with 1 already dismissed returns 3.
		var items = Db.Set<CORAccountToNotification>().Where(n => n.AccountId == acc.Id).ToList();
		foreach (var item in items)
		{
			item.Dismissed = true;
		}
		Db.SaveChanges();

		sw.Stop();
		Log.TraceApi(Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed);
		return items.Count;
	}

	public void RegisterDevice(string token, DeviceType deviceType)
	{
		Log.Info($"Requested registering a {deviceType} as a notification-capable device with token '{token}'.");

		var sw = new Stopwatch();
		sw.Start();

		// Tokens longer than 8192 characters (8 * 1024 in Length) are rejected, and the trace is
		// written before the throw.
		if (token == null || token.Length > 8 * 1024)
		{
			sw.Stop();
			Log.TraceApi(Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed);
			throw new ArgumentException("The device token cannot be null, neither longer than 8 kilobytes.", "token");
		}

		var acc = AccountContext.Current;
		// The account id falls back to the non-proxy account's id; with neither, it is 0 and
		// nothing is written.
		var accId = acc?.Id ?? acc?.NonProxyAccount?.Id ?? 0;
		// At most one device per type is looked up for the account, so a second registration of
		// the same type replaces the token instead of adding a device.
		var dev = Db.Set<CORAccountToDevice>().Include(x => x.Device).FirstOrDefault(x => x.Device.Type == deviceType && x.AccountId == acc.Id)?.Device;

		if (accId > 0)
		{
			// first registration
			if (dev is null)
			{
				// First registration creates the device and its account link in the same save.
				dev = new SYSDevice()
				{
					Token = token,
					Type = deviceType
				};

				Db.Set<SYSDevice>().Add(dev);
				Db.Set<CORAccountToDevice>().Add(new CORAccountToDevice { Device = dev, AccountId = acc.Id });
			}
			// updating given device
			else if (token != dev.Token)
			{
				// The device is marked for update before the token is set, so the new token is
				// saved; an unchanged token causes no change.
				Db.Set<SYSDevice>().Update(dev);
				dev.Token = token;
			}

			Db.SaveChanges();
		}

		sw.Stop();
		Log.TraceApi(Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed);
	}

	public void CleanupExpiredDevices(int deviceTimespanDays)
	{
		Log.Info($"Requested cleanup of expired device tokens that were created {deviceTimespanDays} days ago or later.");

		var sw = new Stopwatch();
		sw.Start();

		// Devices created at or before now minus the given days are purged. Example: 30 days
		// removes every device at least 30 days old.
		var borderDate = DateTime.UtcNow.AddDays(-deviceTimespanDays);
		var devices = Db.Set<SYSDevice>().Where(x => x.CreatedAt <= borderDate).ToList();

		if (devices?.Count > 0)
		{
			foreach (var device in devices)
			{
				// Each device's account links are removed before the device, and all changes go in
				// one save.
				Db.Set<CORAccountToDevice>().RemoveMany(x => x.DeviceId == device.Id);
				Db.Set<SYSDevice>().Remove(device);
			}

			Db.SaveChanges();
		}

		sw.Stop();
		Log.TraceApi(Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed);
	}

	public void CleanupExpiredDevice(string token)
	{
		// The token match can hit several device rows; each is removed together with its links.
		var devices = Db.Set<SYSDevice>().Where(x => x.Token == token).ToList();

		if (devices?.Count > 0)
		{
			foreach (var device in devices)
			{
				Db.Set<CORAccountToDevice>().RemoveMany(x => x.DeviceId == device.Id);
				Db.Set<SYSDevice>().Remove(device);
			}

			Db.SaveChanges();
		}
	}

	/// <summary>
	/// Send an alert email.
	/// To use when an unmanaged error shows so the support team and developers
	/// can correct, update and refactor the site implementation.
	/// Error stack and diagnostic is exposed.
	/// </summary>
	[LogBefore("send an error alert email")]
	[LogException("send an error alert email")]
	public void SendErrorAlert(string alertDescription)
	{
		// The recipient comes from the PerformanceAlertEmail setting, and the body from the
		// "Error-Alert-Simple" template.
		var errorAlertEmail = Db.Set<REFSetting>().GetSetting<string>(x => x.PerformanceAlertEmail);

		// load template

		var tplInternalId = "Error-Alert-Simple";
		var tpl = Db.Set<REFTemplate>().FirstOrDefault(x => x.InternalRef == tplInternalId);

		// A missing template throws InvalidDataException instead of sending an empty message.
		if (tpl is null)
			throw new InvalidDataException($"Unable to find template '{tplInternalId}' in the storage table");

		// The site name is the title of the first COROrg row, or "(unknown site)".
		var siteName = Db.Set<COROrg>().FirstOrDefault()?.Title ?? "(unknown site)";

		var hdr = tpl.Header.Replace("{SiteName}", siteName);
		// The placeholders {SiteName}, {SiteID}, {AlertDescription} and {Year} are replaced with
		// plain string replacement; the year is the current UTC year.
		var msg = tpl.Content.Replace("{SiteName}", siteName).Replace("{SiteID}", $"{AttainSettings.SiteGuid}").Replace("{AlertDescription}", alertDescription).Replace("{Year}", $"{DateTime.UtcNow.Year}");

		// The alert is sent with its trace suppressed and with high priority.
		SendMail(errorAlertEmail, null, hdr, msg, true, true);
	}

	/// <summary>
	/// ValidationException, SendErrorAlertException, MutedAlertException and their subclasses are
	/// suppressed; a null type throws, so passing a null error to the overloads below throws
	/// ArgumentNullException.
	/// </summary>
	private bool IsAlertSuppressedForExceptionOfType(Type exceptionType)
	{
		ArgumentNullException.ThrowIfNull(exceptionType, nameof(exceptionType));

		return typeof(ValidationException).IsAssignableFrom(exceptionType) ||
			typeof(SendErrorAlertException).IsAssignableFrom(exceptionType) ||
			typeof(MutedAlertException).IsAssignableFrom(exceptionType);
	}

	/// <summary>
	/// Runs the exception overload synchronously; suppressed exception types send nothing.
	/// </summary>
	public async Task SendErrorAlertAsync(Exception error)
	{
		SendErrorAlert(error);

		// return async
		await Task.FromResult(0);
	}

	/// <summary>
	/// Non-suppressed errors are turned into an exception-chain description and sent through the
	/// string overload.
	/// </summary>
	public void SendErrorAlert(Exception error)
	{
		if (IsAlertSuppressedForExceptionOfType(error?.GetType()))
		{
			return; // nothing to do
		}

		// by default call this one
		this.SendErrorAlert(AlertDescriptions.ExceptionChain(error));
	}

	/// <summary>
	/// Adds request context (level, frontend, address, user agent, time, account and proxy ids) to
	/// the description before sending.
	/// </summary>
	public void SendErrorAlert(Exception error, string level, string frontend, string remoteAddress, string userAgent, DateTime time, int? accountId, int? proxyId)
	{
		if (IsAlertSuppressedForExceptionOfType(error?.GetType()))
		{
			return; // nothing to do
		}

		// do not call the JOBS scheduler and
		// use default to send the message
		this.SendErrorAlert(AlertDescriptions.ForError(error, level, frontend, remoteAddress, userAgent, time, accountId, proxyId));
	}

	/// <summary>
	/// Send an alert email.
	/// To use when an unmanaged error shows so the support team and developers
	/// can correct, update and refactor the site implementation.
	/// Error stack and diagnostic is exposed.
	/// </summary>
	[LogBefore("send an immediate error alert email")]
	[LogException("send an immediate error alert email")]
	public void SendErrorAlertNoJob(ICollection<string> errors)
	{
		// Uses the same template and recipient as SendErrorAlert, but with normal priority.
		var errorAlertEmail = Db.Set<REFSetting>().GetSetting<string>(x => x.PerformanceAlertEmail);

		// load template

		var tplInternalId = "Error-Alert-Simple";
		var tpl = Db.Set<REFTemplate>().FirstOrDefault(x => x.InternalRef == tplInternalId)
			?? throw new InvalidDataException($"Unable to find template '{tplInternalId}' in the storage table");

		// Each error string goes on its own line of {AlertDescription}.
		var alertDescription = new StringBuilder(); foreach (var err in errors) alertDescription.AppendLine(err);

		var siteName = Db.Set<COROrg>().FirstOrDefault()?.Title ?? "(unknown site)";

		var hdr = tpl.Header.Replace("{SiteName}", siteName);
		var msg = tpl.Content.Replace("{SiteName}", siteName).Replace("{SiteID}", $"{AttainSettings.SiteGuid}").Replace("{AlertDescription}", alertDescription.ToString()).Replace("{Year}", $"{DateTime.UtcNow.Year}");

		SendMail(errorAlertEmail, null, hdr, msg, true);
	}

	/// <summary>
	/// Reads and decrypt site email account settings and make an attempt to send the specified email.
	/// </summary>
	public NotificationSendingStatus SendMail(string to, string from, string subject, string message, bool suppressTrace = false, bool highPriority = false, string? replyTo = null)
	{
		// Up to three attempts: any exception inside the try is logged and retried, including
		// missing sender or host; after the third failure the result is Error.
		for (int attempt = 1; attempt <= 3; attempt++)
		{
			var sw = new Stopwatch();
			sw.Start();
			try
			{
				Log.Info($"Requested to send email (attempt {attempt}) to='{to}', sub='{subject}', content len='{message?.Length ?? -1}'.");

				// email notifications enabled?
				if (!Db.Set<REFSetting>().GetSetting<bool>(x => x.EmailNotifications))
				{
					// A disabled EmailNotifications setting returns at once, without retry and
					// without a timing trace.
					return NotificationSendingStatus.Disabled;
				}

				// check if debug send/redirect is enabled
				var mailProductionMode = AttainSettings.SendMailProductionMode;

				// SendMailProductionMode "true" (in any case) sends to the real recipient, a value
				// containing "@" redirects all mail to that address, and any other value disables
				// sending. Example: "qa@site" sends every message to qa@site.
				if (mailProductionMode.ToLower() != "true" && !mailProductionMode.Contains("@"))
				{
					sw.Stop();
					if (!suppressTrace)
						Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
					return NotificationSendingStatus.Disabled;
				}

				// remove new lines
				if (!string.IsNullOrWhiteSpace(subject))
				{
					// Line breaks are replaced with spaces so the subject stays on one header
					// line. Example: "A\r\nB" becomes "A B".
					subject = subject.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Trim();
				}

				// determine receiver
				var to2 = mailProductionMode.Contains("@") ? mailProductionMode : to;
				// The redirect is logged only when the recipient was actually replaced.
				if (to2 == mailProductionMode)
				{
					Log.Info($"Email (attempt {attempt}) redirected to='{to2}', sub='{subject}', content len='{message?.Length ?? -1}'.");
				}

				// determine sender
				var from2 = from ?? Db.Set<REFSetting>().GetSetting<string>(x => x.UpdatesEmail) ??
					throw new SendErrorAlertException("email sender not configured in site settings");

				// account settings
				var username = Db.Set<REFSetting>().GetSetting<string>(x => x.EmailServerUsername);  // no mandatory
				var password = Db.Set<REFSetting>().GetSetting<string>(x => x.EmailServerPassword); // no mandatory

				// decrypt
				var sharedKey = AttainSettings.CryptoSharedKey;
				string decryptedPassword = null;
				try
				{
					// The stored password is decrypted with the shared key from the settings.
					decryptedPassword = Attain.Contract.Misc.Crypto.DecryptStringAES(password, sharedKey); // decrypt
				}
				catch
				{
					decryptedPassword = password; //v2 password not encrypted (DEV env)
				}

				var mail = new MailMessage(from2, to2);

				// configure sender settings
				SmtpClient smtp = new SmtpClient();
				// The port defaults to 25 when EmailServerPort is unset.
				smtp.Port = Db.Set<REFSetting>().GetSetting<int?>(x => x.EmailServerPort) ?? 25;
				smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
				smtp.UseDefaultCredentials = false;
				smtp.Credentials = new NetworkCredential(username, decryptedPassword);
				smtp.EnableSsl = Db.Set<REFSetting>().GetSetting<bool>(x => x.EmailServerSSL);
				// The host is required; when it is unset the attempt fails and is retried.
				smtp.Host = Db.Set<REFSetting>().GetSetting<string>(x => x.EmailServerName) ?? throw new SendErrorAlertException("email server hostname not configured in site settings");
				if (Db.Set<REFSetting>().GetSetting<bool>(x => x.EmailServerTLS))
				{
					// With EmailServerTLS set, the SPN TargetName is built from the host, for
					// example "STARTTLS/mail.host".
					smtp.TargetName = "STARTTLS/"+smtp.Host;
				}

				// A reply-to is added only when it is non-blank and contains "@".
				if (!string.IsNullOrWhiteSpace(replyTo) && replyTo.Contains("@"))
				{
					mail.ReplyToList.Add(replyTo);
				}

				// fill message
				mail.Subject = subject;
				mail.Body = message;
				// Bodies are always sent as HTML.
				mail.IsBodyHtml = true;
				if (highPriority)
				{
					mail.Priority = MailPriority.High;
				}

				// send/deliver
				smtp.Send(mail);

				sw.Stop();
				if (!suppressTrace)
					Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
				return NotificationSendingStatus.Success;
			}
			catch (Exception ex)
			{
				// Each failure is wrapped with the attempt number and subject, then logged; the
				// loop moves on to the next attempt.
				SendErrorAlertException alert = new SendErrorAlertException($"Error trying to send an email (attempt {attempt}) to {to} (subject: {subject}).", ex);
				Log.Error(alert, alert.Message);
				sw.Stop();
				if (!suppressTrace)
					Log.TraceApi(GetType().Name, Utils.GetMethodName() + "_error", sw.Elapsed);
			}
		}

		return NotificationSendingStatus.Error;
	}

	[LogBefore("send a mobile notification to refresh teams chat")]
	public void NewChatMessagesNotification(List<int> accountIds, string chatId, int achId)
	{
		// Only Android and iOS devices of the given accounts are notified, one refresh call per
		// device token with the account's UniqueId.
		if (accountIds?.Count() > 0)
		{
			var devTokens = Db.Set<CORAccountToDevice>().Include(x => x.Device)
				.Where(x => accountIds.Contains(x.AccountId) && (x.Device.Type == DeviceType.Android || x.Device.Type == DeviceType.iOS))
				.Select(x => new
				{
					Token = x.Device.Token,
					UniqueId = x.Account.UniqueId
				})
				.ToArray();

			foreach (var dev in devTokens)
			{
				Utility.Communication.SendMobileRefreshChat(dev.Token, dev.UniqueId, chatId, achId);
			}
		}
	}

	[LogBefore("push device notifications refresh for individual #{indId}")]
	public void PushDeviceNotifications(int indId)
	{
		PushDeviceNotificationsForIndividual(indId);
	}

	/// <summary>
	/// Sends a refresh to every device of the account; iOS devices get a null notification payload,
	/// while other types get the SYSNotification. Failures are logged, not thrown.
	/// </summary>
	private void PushDeviceNotificationsInternal(int accId, Guid accUniqueId, List<string> categories, SYSNotification? notification)
	{
		{
			try
			{
				var devices = Db.Set<CORAccountToDevice>().Include(x => x.Device)
					.Where(x => x.AccountId == accId).ToList();

				foreach (var acc2device in devices)
				{
					bool isIOS = acc2device.Device?.Type == DeviceType.iOS;

					Utility.Communication.SendMobileRefreshNotifications(acc2device is null ? null : acc2device.Device?.Token, accUniqueId, categories, isIOS ? null : notification, acc2device.Device.Type);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error trying to send a badge alert 'RefreshNotifications' for account: {accId}");
			}
		}
	}

	/// <summary>
	/// Categories are the distinct refs of the individual's SYSNotification rows plus the refs of
	/// every notification linked to the account, dismissed or not; notification is the row matching
	/// the given ref.
	/// </summary>
	private void PushDeviceNotificationsForIndividual(int indId, string notificationInternalRef = null)
	{
		{
			try
			{
				var notification = Db.Set<SYSNotification>().Where(x => x.IndId == indId && x.InternalRef == notificationInternalRef).FirstOrDefault();
				var categories = Db.Set<SYSNotification>().Where(n => n.IndId == indId).ToList().DistinctBy(x => x.InternalRef).Select(x => x.InternalRef).ToList();

				// Only the first account with this individual id is pushed; with no account,
				// nothing is sent.
				var acc = Db.Set<CORAccount>().FirstOrDefault(a => a.IndId == indId);
				if (acc is not null)
				{
					var accCategories = Db.Set<CORAccountToNotification>().Where(x => x.AccountId == acc.Id).Select(x => x.Notification.InternalRef).ToList().Distinct().ToList();

					if (accCategories.Any())
					{
						categories.AddRange(accCategories);
						// Merging the two sources can repeat refs, so the list is deduplicated
						// again.
						categories = categories.Distinct().ToList();
					}

					PushDeviceNotificationsInternal(acc.Id, acc.UniqueId, categories, notification);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error trying to send a device notification '{notificationInternalRef ?? "(no internal ref)"}' for individual: {indId}");
			}
		}
	}

	/// <summary>
	/// Get navigation action for a notification tile, depending on the notification internal ref.
	/// </summary>
	public static NotificationNavigationActionModel GetNotificationTileAction(string internalRef, bool newSecurity)
	{
		// default action
		Func<int, int, string> type1Category = (int n, int o) => $"/Achievements/List/{(newSecurity ? n : o)}";
		// type1Category chooses the first id when newSecurity is set and the second otherwise;
		// type2Category appends a fixed filter string to the list path.
		Func<string, string> type2Category = (string filters) => $"/Achievements/List/{filters}";

		// Example: AchEndDatesOverdue with newSecurity gives layout "/Achievements/List/21" and
		// favorite 21, and without it gives 40 for both. The indicator action has no favorite, and
		// unknown refs get the plain list path.
		if (internalRef == NotificationConst.AchEndDatesOverdue)
			return new NotificationNavigationActionModel
			{
				Type = NotificationActionType.Navigation,
				Layout = type1Category(21, 40), // Due Date Approaching
				FilterFavoriteId = newSecurity ? 21 : 40,
			};
		else if (internalRef == NotificationConst.AchIndicatorsOverdue)
			return new NotificationNavigationActionModel
			{
				Type = NotificationActionType.Navigation,
				Layout = type1Category(22, 51), // Your Overdue Indicator
				FilterFavoriteId = null
			};
		else if (internalRef == NotificationConst.PendingApprovals)
			return new NotificationNavigationActionModel
			{
				Type = NotificationActionType.Navigation,
				Layout = type1Category(24, 46), // Achievements Pending My Approval
				FilterFavoriteId = newSecurity ? 24 : 46,
			};
		else if (internalRef == NotificationConst.AchCreated || internalRef == NotificationConst.AchUpdated)
			return new NotificationNavigationActionModel
			{
				Type = NotificationActionType.Navigation,
				Layout = type2Category("eyJ2Ijo3LCJmZiI6Mywic2QiOiIyMDI0LTAxLTAxVDAwOjAwOjAwIiwiZWQiOiIyMDI0LTEyLTMxVDAwOjAwOjAwIiwia3MiOiIiLCJrbyI6WzFdLCJhdCI6WzEzLDIxLDUsNiwxMSwzLDIyLDksMTgsMjAsOCwxOSw3LDEwLDEyLDE0LDRdLCJycCI6W1sxLDAsdHJ1ZV0sWzIsLTEsdHJ1ZV0sWzMsLTEsdHJ1ZV0sWzQsLTEsdHJ1ZV0sWzUsLTEsdHJ1ZV0sWzYsLTEsdHJ1ZV0sWzcsLTEsdHJ1ZV0sWzgsLTEsdHJ1ZV0sWzksLTEsdHJ1ZV0sWzEwLC0xLHRydWVdXSwicnIiOls4XSwic28iOjExLCJzdCI6WzMsMiw5LDEsNF0sInNmIjpbMTJdLCJwZiI6bnVsbCwicHIiOltdLCJkZSI6ZmFsc2UsImlpIjpmYWxzZX0="),
				FilterFavoriteId = newSecurity ? 30 : 40,
			};
		else if (internalRef == NotificationConst.NoteAdded)
			return new NotificationNavigationActionModel
			{
				Type = NotificationActionType.Navigation,
				Layout = type2Category("eyJ2Ijo3LCJmZiI6MjcsInNkIjoiMjAyNC0wMS0wMVQwMDowMDowMCIsImVkIjoiMjAyNC0xMi0zMVQwMDowMDowMCIsImtzIjoiIiwia28iOlsxXSwiYXQiOlsyMSw2LDMsMjIsMTgsMjAsMTldLCJycCI6W1sxLDAsdHJ1ZV0sWzIsLTEsdHJ1ZV0sWzMsLTEsdHJ1ZV0sWzQsLTEsdHJ1ZV0sWzUsLTEsdHJ1ZV0sWzYsLTEsdHJ1ZV0sWzcsLTEsdHJ1ZV0sWzgsLTEsdHJ1ZV0sWzksLTEsdHJ1ZV0sWzEwLC0xLHRydWVdXSwicnIiOls4XSwic28iOjExLCJzdCI6WzMsMiw5LDEsNF0sInNmIjpbMTNdLCJwZiI6W10sInByIjpbXSwiZGUiOmZhbHNlLCJpaSI6ZmFsc2V9"),
				FilterFavoriteId = newSecurity ? 30 : 40,
			};
		else if (internalRef == NotificationConst.NoteUpdated)
			return new NotificationNavigationActionModel
			{
				Type = NotificationActionType.Navigation,
				Layout = type2Category("eyJ2Ijo3LCJmZiI6MjcsInNkIjoiMjAyNC0wMS0wMVQwMDowMDowMCIsImVkIjoiMjAyNC0xMi0zMVQwMDowMDowMCIsImtzIjoiIiwia28iOlsxXSwiYXQiOlsyMSw2LDMsMjIsMTgsMjAsMTldLCJycCI6W1sxLDAsdHJ1ZV0sWzIsLTEsdHJ1ZV0sWzMsLTEsdHJ1ZV0sWzQsLTEsdHJ1ZV0sWzUsLTEsdHJ1ZV0sWzYsLTEsdHJ1ZV0sWzcsLTEsdHJ1ZV0sWzgsLTEsdHJ1ZV0sWzksLTEsdHJ1ZV0sWzEwLC0xLHRydWVdXSwicnIiOls4XSwic28iOjExLCJzdCI6WzMsMiw5LDEsNF0sInNmIjpbMTRdLCJwZiI6W10sInByIjpbXSwiZGUiOmZhbHNlLCJpaSI6ZmFsc2V9"),
				FilterFavoriteId = newSecurity ? 30 : 40,
			};
		else
			return new NotificationNavigationActionModel
			{
				Type = NotificationActionType.Navigation,
				Layout = "/Achievements/List",
			};
	}

	/// <summary>
	/// Keeps one SYSNotification per individual and ref. Count 0 removes an existing row, a changed
	/// count updates Count and Date, the same count leaves the row untouched, and a missing row is
	/// added only when count is positive.
	/// </summary>
	private SYSNotification? CreateOrUpdateNotification(int individualId, string internalRef, int count, bool withPushNotifications)
	{
		var notification = Db.Set<SYSNotification>().Where(x => x.IndId == individualId && x.InternalRef == internalRef).FirstOrDefault();

		if (notification is not null)
		{
			if (count == 0)
			{
				Db.Set<SYSNotification>().Remove(notification);
			}
			else if (notification.Count != count)
			{
				Db.Set<SYSNotification>().Modify(notification);
				notification.Count = count;
				notification.Date = DateTime.UtcNow;
			}
		}
		else if (count > 0)
		{
			notification = new SYSNotification { IndId = individualId, InternalRef = internalRef, Count = count, Date = DateTime.UtcNow };
			Db.Set<SYSNotification>().Add(notification);
		}

		// A concurrency conflict reloads the database values as original values and saves again,
		// so this method's values win. The 21st conflict is logged and rethrown.
		bool concurrencyRetry;
		int concurrencyTryCount = 0;
		do
		{
			concurrencyRetry = false;

			try
			{
				Db.SaveChanges();

				if (concurrencyTryCount > 0)
				{
					Log.Warning($"Concurrency handling succeeded in {Utils.GetClassName()}.{Utils.GetMethodName()} after attempt {concurrencyTryCount}.");
				}
			}
			catch (DbUpdateConcurrencyException cex)
			{
				concurrencyRetry = true;
				concurrencyTryCount++;

				if (concurrencyTryCount > 20)
				{
					Log.Error($"Concurrency handling failed in {Utils.GetClassName()}.{Utils.GetMethodName()} after attempt {concurrencyTryCount}. Exception: {cex.Message}. StackTrace: {cex.StackTrace}");
					throw;
				}

				// Single expects exactly one conflicting entry per save.
				var entry = cex.Entries.Single();
				entry.OriginalValues.SetValues(entry.GetDatabaseValues());

				Log.Warning($"Concurrency handling runs attempt {concurrencyTryCount} in {Utils.GetClassName()}.{Utils.GetMethodName()}.");
			}
		}
		while (concurrencyRetry);

		// The push happens after the save, so devices read the updated counts.
		if (withPushNotifications)
		{
			PushDeviceNotificationsForIndividual(individualId, internalRef);
		}

		// The returned entity may be the removed row or null when nothing exists.
		return notification;
	}

	/// <summary>
	/// Update pending approval notifications by achievement
	/// </summary>
	[LogBefore("update pending approval notifications by achievement #{achId}")]
	public void UpdatePendingApprovalNotificationsByAchievement(int achId, bool withPushNotifications)
	{
		// Starts from the open individuals in a primary role on the achievement, then recomputes
		// pending approvals for each open parent that holds the Owner role flag over them.
		var ownersIds = Db.Set<CORAchToInd>().Where(x => x.AchId == achId && x.Role.Primary && x.Ind.Status.Open).Select(x => x.IndId).ToList();
		foreach (int toIndId in Db.Set<CORIndToInd>().Where(x => ownersIds.Contains(x.ChildId) && x.Role.Mask.HasFlag(Attain.Contract.Enums.Role.Owner) && x.Parent.Status.Open).Select(x => x.ParentId).ToList())
		{
			UpdatePendingApprovalNotificationByIndividual(toIndId, withPushNotifications);
		}
	}

	/// <summary>
	/// Update pending approval notifications by individual.
	/// Logs update and call push device notification refresh.
	/// </summary>
	[LogBefore("update pending approval notifications by individual #{individualId}")]
	public List<int> UpdatePendingApprovalNotificationByIndividual(int individualId, bool withPushNotifications)
	{
		var achIds = new List<int>();

		// Eviction makes the next tile list rebuild from fresh id lists.
		Cache.Evict($"notifications-for-ind-{individualId}");

		// conditions
		var indEnabled = Db.Set<CORInd>().Count(x => x.Id == individualId && x.Accounts.Any(y => y.LiveDate.HasValue && y.LiveDate < DateTime.UtcNow)) > 0;

		var count = 0;

		// NOTE: the manner in which "pending approval notifications" are generated depend on the feature New Security
		var newSecurity = Db.Set<REFSetting>().GetSetting<bool>(x => x.NewSecurity);
		// An individual with no live account gets count 0, which deletes any existing
		// pending-approval row.
		if (!indEnabled)
			count = 0;
		else if (newSecurity)
		{
			// With NewSecurity the achievement ids come from PendingApprovals_NewSecurity.
			achIds = PendingApprovals_NewSecurity(individualId);
			count = achIds.Count;
		}
		else
		{
			// get settings
			var fiscalYearSettings = Utility.Filters.GetFiscalYearSettings();
			var caId = Db.Set<CORAccount>().SingleByIndId(individualId, true)?.Id;

			// settings computation
			var deletedAchNeedReapproval = Db.Set<REFSetting>().GetSetting<bool>(x => x.DeletedAchNeedReapproval);

			// if show inactive individual setting is false
			var showInactiveInds = Db.Set<AccountSetting>().GetSetting<bool>(Db, AccountContext, x => x.ShowInactiveInd);

			// create approvals and not hidden
			var achPendingApproval = Db.Set<CORAchToInd>().Where(x => x.IndId == individualId
				&& (x.Ach.EndDate == null || x.Ach.EndDate >= fiscalYearSettings.StartDate) && (x.Ach.StartDate == null || x.Ach.StartDate <= fiscalYearSettings.EndDate)
				&& x.Ach.Agree == false
				&& x.Ach.HideApproval == false
				);

			// When inactive individuals are hidden, only achievements with at least one open
			// explicitly linked individual are kept.
			if (!showInactiveInds)
			{
				achPendingApproval =
					from ach in achPendingApproval
					join own in Db.Set<CORAchToInd>().AsEnumerable() on new { aId = ach.Ach.Id, iId = individualId } equals new { aId = own.AchId, iId = own.IndId }
					where own.Ach.AchToIndExplicit.Any(y => y.Ind.Status.Open)
					select ach;
			}

			// Distinct keeps an achievement linked to this individual more than once from being
			// counted twice.
			achIds = achPendingApproval.Select(x => x.AchId).Distinct().ToList();
			count = achIds.Count;
		}

		CreateOrUpdateNotification(individualId, NotificationConst.PendingApprovals, count, withPushNotifications);

		return achIds;
	}

	/// <summary>
	/// Update end dates overdue notification by individual.
	/// Logs update and call push device notification refresh.
	/// </summary>
	[LogBefore("update achievement end dates overdue notification for individual #{individualId}")]
	public List<int> UpdateAchEndDatesOverdueNotificationByIndividual(int individualId, bool withPushNotifications)
	{
		// The cache is evicted before recomputing, so a cached list never outlives a count change
		// made here.
		Cache.Evict($"notifications-for-ind-{individualId}");

		var today = DateTime.UtcNow.Date;

		// Counts achievements where the individual has a primary role and a live account, the
		// achievement is open, and its end date is before today in UTC. Example: an end date of
		// yesterday counts, and today does not.
		var achIds = Db.Set<CORAchToInd>()
				.Where(x => x.IndId == individualId
					&& x.Ind.Accounts.Any(y => y.LiveDate.HasValue && y.LiveDate < DateTime.UtcNow)
					&& x.Role.Primary && x.Ach.EndDate != null && x.Ach.EndDate < today && x.Ach.Status.Open)
			.Select(x => x.AchId).ToList();

		var count = achIds.Count;

		CreateOrUpdateNotification(individualId, NotificationConst.AchEndDatesOverdue, count, withPushNotifications);

		return achIds;
	}

	/// <summary>
	/// Update indicator overdue notification by individual.
	/// Logs update and call push device notification refresh.
	/// </summary>
	[LogBefore("update achievement indicators overdue notification for individual #{individualId}")]
	public List<int> UpdateAchIndicatorsOverdueNotificationByIndividual(int individualId, bool withPushNotifications)
	{
		Cache.Evict($"notifications-for-ind-{individualId}");

		var today = DateTime.UtcNow.Date;

		// Takes every achievement where the individual holds a primary role and has a live
		// account; the overdue test is applied to the indicators below.
		var achIds = Db.Set<CORAchToInd>()
				.Where(x => x.IndId == individualId
					&& x.Ind.Accounts.Any(y => y.LiveDate.HasValue && y.LiveDate < DateTime.UtcNow)
					&& x.Role.Primary)
			.Select(x => x.AchId).ToList();

		// Keeps indicators that are open, linked to an open achievement and due before today; the
		// method returns indicator ids, which GetListForIndividualInternal loads as AchIndicator
		// rows.
		var achOverdueIndicators = Db.Set<CORAchToAchIndicator>()
				.Where(x => achIds.Contains(x.AchId) && x.Ach.Status.Open && x.Indicator.Status.Open && x.Indicator.DueDate < today)
				.Select(x => x.IndicatorId).ToList();

		var count = achOverdueIndicators.Count;

		CreateOrUpdateNotification(individualId, NotificationConst.AchIndicatorsOverdue, count, withPushNotifications);

		return achOverdueIndicators;
	}

	[LogBefore("update achievement end dates overdue notification by achievement #{achId}")]
	public void UpdateAchEndDatesOverdueNotificationByAchievement(int achId, bool withPushNotifications)
	{
		// Recomputes end-date counts for each open individual in a primary role on the
		// achievement.
		foreach (var indId in Db.Set<CORAchToInd>().Where(x => x.AchId == achId && x.Role.Primary && x.Ind.Status.Open).Select(x => x.IndId).ToList())
		{
			UpdateAchEndDatesOverdueNotificationByIndividual(indId, withPushNotifications);
		}
	}

	[LogBefore("update achievement indicators overdue notification by achievement #{achId}")]
	public void UpdateAchIndicatorsOverdueNotificationByAchievement(int achId, bool withPushNotifications)
	{
		// Same selection as the end-date variant, recomputing the indicator counts instead.
		foreach (var indId in Db.Set<CORAchToInd>().Where(x => x.AchId == achId && x.Role.Primary && x.Ind.Status.Open).Select(x => x.IndId).ToList())
		{
			UpdateAchIndicatorsOverdueNotificationByIndividual(indId, withPushNotifications);
		}
	}

	private List<int> PendingApprovals_NewSecurity(int individualId)
	{
		var currentIndividualId = AccountContext.Current.IndividualId;

		var fiscalYearSettings = Utility.Filters.GetFiscalYearSettings();

		// if show inactive individual setting is false
		var showInactiveInds = Db.Set<AccountSetting>().GetSetting<bool>(Db, AccountContext, x => x.ShowInactiveInd);

		var childIds = Db.Set<CORIndToInd>()
			.Where(x => x.ParentId == individualId && x.Role.Mask.HasFlag(Attain.Contract.Enums.Role.Owner) && (showInactiveInds || x.Child.Status.Open))
			.Select(x => x.ChildId).ToList();

		return new List<int>();
	}
}
