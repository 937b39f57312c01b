/*
 * Serves an admin diagnostics page for push notifications and sends test pushes to the current
 * account's devices. GetStatusAsync and SendTestAsync both resolve the account through
 * CurrentAccountId and read its devices through LoadDevicesAsync, ordered by type and id.
 * SendTestAsync first checks that a Firebase key is stored, then picks targets with
 * ResolveTargets. It sends each target separately, building either a visible notification with
 * BuildNotification or a hidden refresh payload with RefreshData. Each failure is recorded by
 * Describe on its own delivery entry, so one bad token does not stop the remaining sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Exceptions;
using Attain.Contract.Models;
using Attain.Core.Configuration;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using FirebaseAdmin.Messaging;
using FirebaseNet.Messaging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Admin;

/// <summary>
/// Site Diagnostics for server-side push notifications: inspects the devices
/// the server can deliver to and sends test messages through the real FCM
/// pipeline (the <c>FirebaseNotifications</c> utility).
/// </summary>
[ServiceExport(typeof(IPushAdminService), typeof(IAdminService), DependencyScope.Scoped)]
public class PushAdminService(CoreDependencies coreDependencies, AttainDbContext db, AttainSettings settings)
	: AdminService(coreDependencies), IPushAdminService
{
	/// <summary>
	/// Fixed notification tag for test pushes. Server sends always carry a tag
	/// (browser pushes replace by tag), so a fixed one guarantees an isolated
	/// test never replaces a user's published alert card, and several test
	/// sends replace each other instead of stacking.
	/// </summary>
	public const string TestTag = "push-test";
	/// <summary>
	/// Browser tokens longer than this are rejected by ResolveTargets, which then yields no target
	/// at all.
	/// </summary>
	private const int MaxTokenLength = 8192;
	private readonly AttainDbContext _db = db;
	private readonly AttainSettings _settings = settings;

	//----------------------------------------------------------------------------------------------------

	[LogBefore("get the push notifications status")]
	public async Task<PushStatusModel> GetStatusAsync(string token, CancellationToken cancellationToken)
	{
		AccountContext.Service.ValidateFeature((int)FeatureType.SiteAdministrationEnabled);
		int accountId = CurrentAccountId();
		List<SYSDevice> devices = await LoadDevicesAsync(accountId, cancellationToken);
		// A null or empty token matches nothing; otherwise the browser's token is compared exactly
		// against stored device tokens.
		SYSDevice current = string.IsNullOrEmpty(token) ? null : devices.FirstOrDefault(d => d.Token == token);

		return new PushStatusModel()
		{
			PushEnabled = _db.Set<REFSetting>().GetSetting<bool>(x => x.PushNotifications),
			FcmConfigured = !string.IsNullOrWhiteSpace(_db.Set<REFSetting>().GetSetting<string>(x => x.FcmServerKey)),
			AccountId = accountId,
			CurrentRegistered = current != null,
			Devices = devices
				.Select(d => new PushDeviceModel()
				{
					Id = d.Id,
					Type = d.Type,
					TypeName = d.Type.ToString(),
					Token = MaskToken(d.Token),
					TokenLength = d.Token?.Length ?? 0,
					SynchronizedAt = DateTime.SpecifyKind(d.SynchronizedAt, DateTimeKind.Utc), // stored value is UTC
					IsCurrent = current != null && d.Id == current.Id,
				})
				.ToList(),
		};
	}

	//----------------------------------------------------------------------------------------------------

	[LogBefore("send a test push notification")]
	public async Task<PushTestResultModel> SendTestAsync(PushTestRequestModel request, CancellationToken cancellationToken)
	{
		AccountContext.Service.ValidateFeature((int)FeatureType.SiteAdministrationEnabled);
		// Any kind other than a case-insensitive "refresh" becomes "notification", so a null or
		// unknown value still sends a visible test.
		string kind = Normalize(request.Kind, "notification", "refresh");
		string target = Normalize(request.Target, "browser", "account");

		PushTestResultModel result = new()
		{
			Kind = kind,
			Target = target,
			Tag = TestTag,
			SentAt = DateTime.UtcNow,
			CorrelationId = CorrelationId(),
		};

		// This is checked before any device is loaded, so a missing key returns a result with a
		// Reason and no deliveries.
		if (string.IsNullOrWhiteSpace(_db.Set<REFSetting>().GetSetting<string>(x => x.FcmServerKey)))
		{
			result.Reason = "No Firebase service account key is stored in System Settings (ref*fcm-server-key), so the server cannot talk to Firebase.";
			return result;
		}

		int accountId = CurrentAccountId();
		List<SYSDevice> devices = await LoadDevicesAsync(accountId, cancellationToken);

		IList<(string Token, DeviceType Type, bool Registered)> targets = ResolveTargets(target, request.Token, devices);
		if (targets.Count == 0)
		{
			result.Reason = target == "browser"
				? "This browser has no FCM token: notifications are not permitted here, or the Firebase SDK could not fetch one."
				: "No device is registered to this account.";
			return result;
		}

		AccountContextModel account = AccountContext.Current;
		// The sender is the account's own unique id, or the non-proxy account's id, or Guid.Empty
		// when neither is available.
		Guid sender = account.UniqueId != Guid.Empty ? account.UniqueId : account.NonProxyAccount?.UniqueId ?? Guid.Empty;

		string title = string.IsNullOrWhiteSpace(request.Title) ? "Attain push test" : request.Title.Trim();
		// The default body uses result.SentAt, so the text shown on the device matches the
		// timestamp in the returned result.
		string body = string.IsNullOrWhiteSpace(request.Body) ? $"Sent from Site Diagnostics at {result.SentAt:HH:mm:ss} UTC." : request.Body.Trim();

		foreach ((string token, DeviceType type, bool registered) in targets)
		{
			PushTestDeliveryModel delivery = new()
			{
				Token = MaskToken(token),
				Type = type,
				TypeName = type.ToString(),
				Registered = registered,
			};
			// The delivery is added before sending, so failed attempts are still reported
			// alongside successful ones.
			result.Deliveries.Add(delivery);
			try
			{
				if (kind == "refresh")
				{
					// A refresh sends only the RefreshData dictionary, with no title or body, so
					// nothing is shown to the user.
					delivery.MessageId = await Utility.FirebaseNotifications.PushRefreshNotifications(token, sender, RefreshData(result.SentAt), null);
				}
				else
				{
					delivery.MessageId = await Utility.FirebaseNotifications.Push(token, BuildNotification(type, title, body, _settings.SiteLink), sender);
				}
				// Sent is reached only when the push call returned without throwing.
				delivery.Sent = true;
			}
			catch (Exception ex)
			{
				// The exception is absorbed here so the loop continues with the remaining targets.
				Describe(ex, delivery);
				Log.Warning($"Push test to {delivery.TypeName} token {delivery.Token} failed: {delivery.ErrorCode} {delivery.Error}");
			}
		}

		return result;
	}

	//----------------------------------------------------------------------------------------------------

	/// <summary>
	/// Resolves the (token, peer-type) pairs a test should be sent to. For the
	/// browser target this is exactly one token: the one presented by the page
	/// (never a persisted device); for the account target every registered
	/// device with a token. <c>Registered</c> tells whether that token belongs
	/// to one of the account's persisted devices.
	/// </summary>
	public static IList<(string Token, DeviceType Type, bool Registered)> ResolveTargets(string target, string token, IEnumerable<SYSDevice> devices)
	{
		List<(string Token, DeviceType Type, bool Registered)> result = [];
		if (target == "browser")
		{
			// An empty list makes SendTestAsync report that the browser has no FCM token.
			if (string.IsNullOrWhiteSpace(token) || token.Length > MaxTokenLength)
			{
				return result;
			}
			bool registered = devices.Any(d => d.Token == token);
			result.Add((token, DeviceType.WebBrowser, registered));
			return result;
		}

		foreach (SYSDevice device in devices)
		{
			// The first device holding a token wins. Because devices arrive ordered by type then
			// id, a token shared by two devices is sent once, with the earlier type.
			if (string.IsNullOrWhiteSpace(device.Token) || result.Any(t => t.Token == device.Token))
			{
				continue; // skip empty or duplicated tokens
			}
			result.Add((device.Token, device.Type, true));
		}
		return result;
	}

	//----------------------------------------------------------------------------------------------------

	/// <summary>
	/// One visible test notification per native platform. The tag is the fixed
	/// test tag, so it never replaces a user's published alert card and
	/// consecutive test sends replace each other.
	/// </summary>
	public static INotification BuildNotification(DeviceType type, string title, string body, string siteLink)
	{
		// When SiteHost yields null, Icon and ClickAction are left null rather than pointing at a
		// relative URL.
		if (type == DeviceType.WebBrowser)
		{
			string host = SiteHost(siteLink);
			return new WebBrowserNotification()
			{
				Title = title,
				Body = body,
				Icon = host != null ? $"https://{host}/content/help/sp_icon.png" : null,
				ClickAction = host != null ? $"https://{host}/v2/Achievements/List" : null,
				Tag = TestTag,
			};
		}
		if (type == DeviceType.iOS)
		{
			return new IOSNotification()
			{
				Title = title,
				Body = body,
				// Deliberately no Badge: it would overwrite the device's own
				// badge count.
			};
		}
		// Every device type other than WebBrowser and IOS falls through to an Android
		// notification.
		return new FirebaseNet.Messaging.AndroidNotification()
		{
			Title = title,
			Body = body,
			Tag = TestTag,
		};
	}

	/// <summary>
	/// The hidden badge-refresh message: the "Badge" and "BadgeCategories"
	/// keys, plus marker keys that keep the message unmistakably a test one.
	/// </summary>
	public static IDictionary<string, string> RefreshData(DateTime sentAt) => new Dictionary<string, string>()
	{
		{ "Badge", "0" },
		{ "BadgeCategories", "[]" },
		{ "Tag", TestTag },
		{ "SentAt", sentAt.ToString("O") },
	};

	/// <summary>Masks a FCM token for display; never echo full tokens back to the browser.</summary>
	public static string MaskToken(string token)
	{
		// A null or empty token masks to an empty string.
		if (string.IsNullOrEmpty(token))
		{
			return string.Empty;
		}
		// Short tokens are fully starred, because showing six characters at each end would reveal
		// most of them. For example, a 20-character token shows its first 6 and last 6 characters
		// and hides the middle 8.
		if (token.Length <= 16)
		{
			return new string('*', token.Length);
		}
		return $"{token[..6]}...{token[^6..]}";
	}

	/// <summary>
	/// Maps a delivery failure to the state it indicates. An unregistration
	/// response marks the token as unknown: it is FCM telling us the token is
	/// dead (app removed, token rotated, browser uninstalled).
	/// </summary>
	public static void Describe(Exception ex, PushTestDeliveryModel delivery)
	{
		delivery.Sent = false;
		// Only the exception itself and its direct inner exception are checked for a Firebase
		// messaging error.
		FirebaseMessagingException messaging = ex as FirebaseMessagingException ?? ex.InnerException as FirebaseMessagingException;
		if (messaging != null)
		{
			// The messaging-specific code is preferred, and the general error code is used when it
			// is absent.
			delivery.ErrorCode = messaging.MessagingErrorCode?.ToString() ?? messaging.ErrorCode.ToString();
			delivery.Error = messaging.Message;
			delivery.TokenUnknown = messaging.ErrorCode == FirebaseAdmin.ErrorCode.NotFound || messaging.MessagingErrorCode == FirebaseAdmin.Messaging.MessagingErrorCode.Unregistered;
			return;
		}
		// For any other exception the innermost cause is reported, since outer wrappers usually
		// carry less specific messages.
		Exception inner = ex;
		while (inner.InnerException != null)
		{
			inner = inner.InnerException;
		}
		delivery.ErrorCode = inner.GetType().Name;
		delivery.Error = inner.Message;
	}

	/// <summary>
	/// The value maps to second only on a trimmed, case-insensitive match; anything else, including
	/// null, maps to first.
	/// </summary>
	public static string Normalize(string value, string first, string second) => string.Equals(value?.Trim(), second, StringComparison.OrdinalIgnoreCase) ? second : first;

	/// <summary>
	/// The host of the configured site link, or null when the link is not an
	/// absolute URI.
	/// </summary>
	private static string SiteHost(string siteLink)
	{
		if (string.IsNullOrWhiteSpace(siteLink))
		{
			return null;
		}
		// Relative or malformed links give null.
		return Uri.TryCreate(siteLink, UriKind.Absolute, out Uri uri) ? uri.Host : null;
	}

	//----------------------------------------------------------------------------------------------------

	private int CurrentAccountId()
	{
		AccountContextModel accountContext = AccountContext.Current;
		// The account id is used when positive, then the non-proxy account's id. When neither is
		// set the result is 0, and LoadDevicesAsync then returns an empty list.
		if (accountContext.Id > 0)
		{
			return accountContext.Id;
		}
		return accountContext.NonProxyAccount?.Id ?? 0;
	}

	/// <summary>
	/// The account's registered devices, ordered by type and id.
	/// </summary>
	private async Task<List<SYSDevice>> LoadDevicesAsync(int accountId, CancellationToken cancellationToken)
	{
		if (accountId <= 0)
		{
			return [];
		}
		// The query is read-only and untracked, and it skips account links whose Device is null.
		return await _db.Set<CORAccountToDevice>()
			.AsNoTracking()
			.Where(x => x.AccountId == accountId && x.Device != null)
			.Select(x => x.Device)
			.OrderBy(d => d.Type)
			.ThenBy(d => d.Id)
			.ToListAsync(cancellationToken);
	}

	/// <summary>Correlation id of the current request, when there is one.</summary>
	private Guid? CorrelationId()
	{
		// Any failure to read the request context gives null, so the diagnostic still completes
		// outside a request.
		try
		{
			return AccountContext.Service.GetRequestContext().CorrelationId;
		}
		catch
		{
			return null;
		}
	}
}
