/*
 * Sends Apple push notifications through a PushSharp APNs broker that is built lazily for one
 * device type at a time. EnsureInitialized compares the requested type with the one the current
 * broker was built for. On a mismatch it calls RegisterNotificationsService, which reads the
 * certificate file name, password and production flag from settings, loads the certificate from
 * App_Data/Certificates under the content root, and stops and replaces any running broker. Broker,
 * Initialized and InitializedDeviceType are shared state across all push methods. Payloads are
 * hand-built JSON strings, and send errors are logged rather than thrown.
 */
using PushSharp.Apple;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Logging;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;
using ThreadPool = System.Threading.ThreadPool;

namespace Attain.Core.Utility;

/// <inheritdoc />
[ServiceExport(typeof(IPushSharpUtilityService), typeof(IUtilityService))]
public class PushSharpUtilityService : UtilityService, IPushSharpUtilityService {
  /// <summary>
  /// Stays non-null after the first successful registration, even when Initialized is later
  /// cleared.
  /// </summary>
  protected ApnsServiceBroker? Broker;
  /// <summary>
  /// Set true only after Broker.Start succeeds. The push paths check it through EnsureInitialized
  /// before dereferencing Broker.
  /// </summary>
  protected bool Initialized;
  /// <summary>
  /// The device type Broker was configured for. It is only meaningful while Initialized is true.
  /// </summary>
  protected DeviceType InitializedDeviceType;
  private readonly IAccountContextService _accountContext;
  private readonly IWebHostEnvironment _webHostEnvironment;
  public PushSharpUtilityService(CoreDependencies coreDependencies, IAccountContextService accountContext, IWebHostEnvironment webHostEnvironment) : base(coreDependencies) {
    _accountContext = accountContext;
    _webHostEnvironment = webHostEnvironment;
    Initialized = false;
  }

  private string GetCertificatePath(string certFileName) {
    return Path.Combine(_webHostEnvironment.ContentRootPath, "App_Data", "Certificates", certFileName);
  }

  protected virtual void RegisterNotificationsService(DeviceType deviceType) {
    // An unsupported device type gets an empty file name, so the path points at the certificates
    // directory itself. File.Exists is false for a directory, so registration is skipped and
    // Initialized stays false.
    var certSetting = deviceType switch {
      DeviceType.MacOS => Db.Set<REFSetting>().GetSetting<string>(x => x.APNSMacOSCert),
      DeviceType.iOS => Db.Set<REFSetting>().GetSetting<string>(x => x.APNSiOSCert),
      _ => ""
    };

    var finalCertFileName = certSetting;
    var certificatePath = GetCertificatePath(finalCertFileName);

    var isProdEnvironment = deviceType switch {
      DeviceType.MacOS => Db.Set<REFSetting>().GetSetting<bool>(x => x.APNSMacOSProd),
      DeviceType.iOS => Db.Set<REFSetting>().GetSetting<bool>(x => x.APNSiOSProd),
      _ => false
    };

    var environment = isProdEnvironment ? ApnsConfiguration.ApnsServerEnvironment.Production : ApnsConfiguration.ApnsServerEnvironment.Sandbox;

    if (File.Exists(certificatePath)) {
      try {
        var data = File.ReadAllBytes(certificatePath);

        var certificatePassword = deviceType switch {
          DeviceType.MacOS => Db.Set<REFSetting>().GetSetting<string>(x => x.APNSMacOSPass),
          DeviceType.iOS => Db.Set<REFSetting>().GetSetting<string>(x => x.APNSiOSPass),
          _ => ""
        };

        var config = new ApnsConfiguration(environment, data, certificatePassword, false);
        // The running broker is stopped before it is replaced. A failure while stopping is only
        // logged and does not block building the new one.
        if (Initialized && Broker != null) {
          Initialized = false;
          try {
            Broker.Stop();
          } catch (Exception stopEx) {
            Log.Error("[Broker.RegisterNotificationsService] Stop Exception: " + stopEx);
          }
        }
        // Each new broker instance gets its own event handlers, so handlers are attached once per
        // instance.
        Broker = new ApnsServiceBroker(config);

        Broker.OnNotificationFailed += Broker_OnNotificationFailed;
        Broker.OnNotificationSucceeded += Broker_OnNotificationSucceeded;

        Broker.Start();

        Initialized = true;
        InitializedDeviceType = deviceType;
        // Only the lengths of the password and certificate are logged, not their contents.
        Log.Info($"[Broker.RegisterNotificationsService] Complete. Production='{environment}', PwdLen='{certificatePassword.Length}', CertLen='{data.Length}', Host='{config.Host}', Port='{config.Port}'");
      } catch (Exception ex) {
        // Any failure, such as a wrong password or a bad certificate, leaves Initialized false, so
        // the next push call tries to register again.
        Initialized = false;
        Log.Error($"[Broker.RegisterNotificationsService] Exception '{ex.Message}'.");
      }
    } else {
      Initialized = false;
      Log.Info($"[Broker.RegisterNotificationsService] Certificate not found at '{certificatePath}'.");
    }
  }

  /// <summary>
  /// Handles the <see cref="ApnsServiceBroker.OnNotificationFailed"/> event.
  /// </summary>
  /// <param name="notification">Notification.</param>
  /// <param name="exception">Exception.</param>
  private void Broker_OnNotificationFailed(ApnsNotification notification, AggregateException exception) {
    var logString = AppleNotificationToLogString(notification);
    // The lambda returns true for every inner exception, which marks them all as handled, so
    // Handle does not rethrow.
    exception.Handle(ex => {
      var error = ex is ApnsNotificationException nex
          ? $"code: {nex.ErrorStatusCode}, msg: {nex.Message}"
          : ex.Message + ", inner: " + ex.InnerException?.Message;
      Log.Error($"[Broker.OnNotificationFailed] {error}, notification: {logString}");
      return true;
    });
  }

  /// <summary>
  /// Handles the <see cref="ApnsServiceBroker.OnNotificationSucceeded"/> event.
  /// </summary>
  /// <param name="notification">Notification.</param>
  private void Broker_OnNotificationSucceeded(ApnsNotification notification) {
    AppleNotificationToLogString(notification);
  }

  protected bool EnsureInitialized(DeviceType deviceType) {
    // Example: if the broker was built for iOS and a macOS token arrives, the broker is rebuilt
    // for macOS. The return value reflects whether that registration succeeded.
    if (!Initialized || InitializedDeviceType != deviceType) {
      RegisterNotificationsService(deviceType);
    }

    return Initialized;
  }

  /// <inheritdoc />
  public virtual void PushNotifications(ICollection<KeyValuePair<string, DeviceType>> deviceTokens, string action, string message, int badge) {
    // Tokens are sent in collection order, and each change of device type between consecutive
    // tokens rebuilds the broker. A token whose type cannot be initialized is skipped, and the
    // remaining tokens are still processed.
    foreach (var deviceToken in deviceTokens) {
      if (!EnsureInitialized(deviceToken.Value)) {
        continue;
      }

      PushNotificationImpl(deviceToken.Key, action, message);
    }
  }

  /// <inheritdoc />
  public virtual void PushNotification(string deviceToken, DeviceType deviceType, string title, string message, int badge) {
    if (!EnsureInitialized(deviceType)) {
      return;
    }

    PushNotificationImpl(deviceToken, title, message);
  }

  protected virtual void PushNotificationImpl(string deviceToken, string title, string message) {
    try {
      // With no account context or no current account, Guid.Empty is sent as RemoteAccountUID.
      var uid = _accountContext?.Get()?.UniqueId ?? Guid.Empty;
      // JsonConvert.ToString quotes and escapes the title and message, so quotes or newlines in
      // them still give valid JSON, and null becomes an empty string. The date uses the en-US
      // culture so its format does not depend on the server culture.
      var jsonPayload = "{\"Date\":\"" + DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US")) + $"\",\"Sync\":\"0\",\"RemoteAccountUID\":\"{uid}\"," + "\"aps\":{\"alert\":{\"title\":" + JsonConvert.ToString(title ?? "") + ",\"body\":" + JsonConvert.ToString(message ?? "") + "},\"content-available\":1}}";

      var notification = new ApnsNotification {
        DeviceToken = deviceToken,
        Payload = JObject.Parse(jsonPayload)
      };

      Log.Info($"[Broker.PushNotificationImpl] Payload '{jsonPayload}'.");

      // Relies on callers having passed EnsureInitialized. Any exception, including a payload
      // parse error, is logged and swallowed.
      Broker!.QueueNotification(notification);
    } catch (Exception ex) {
      Log.Error(ex, "{0}", ex.Message);
    }
  }

  /// <inheritdoc />
  public virtual void PushSilentBadge(string deviceToken, DeviceType deviceType, int badge) {
    if (!EnsureInitialized(deviceType)) {
      return;
    }

    PushSilentBadgeIml(deviceToken, badge);
  }

  private void PushSilentBadgeIml(string deviceToken, int badge) {
    try {
      var uid = _accountContext?.Get()?.UniqueId ?? Guid.Empty;
      // The badge count goes into custom data as a string rather than into aps. The aps section
      // carries only content-available, so no alert is shown.
      var jsonPayload = "{\"Badge\":\"" + badge + "\",\"Date\":\"" + DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US")) + $"\",\"RemoteAccountUID\":\"{uid}\"," + "\"aps\":{\"content-available\":1}}";
      var notification = new ApnsNotification {
        DeviceToken = deviceToken,
        Payload = JObject.Parse(jsonPayload)
      };

      Broker!.QueueNotification(notification);
    } catch (Exception ex) {
      Log.Error(ex, "{0}", ex.Message);
    }
  }

  /// <inheritdoc />
  public void WaitForNotificationsQueueComplete() {
    // Stop runs on a thread-pool thread, so this method returns at once. The broker current at
    // call time is passed as state, and clearing Initialized makes the next push register a fresh
    // broker.
    ThreadPool.QueueUserWorkItem(obj => {
      var broker = obj as ApnsServiceBroker;
      if (broker != null && Initialized) {
        Initialized = false;
        try {
          broker.Stop();
        } catch (Exception ex) {
          Log.Error("[Broker.WaitForNotificationsQueueComplete] Stop/Dispose Exception: " + ex);
        }
      }
    }, Broker);
  }

  private string AppleNotificationToLogString(ApnsNotification ntf) {
    // The doubled braces escape literal braces for string.Format. The data field is the
    // notification's own ToString output.
    return string.Format("{{\"devicetoken\":\"{0}\",\"identifier\":\"{1}\",\"expires\":\"{2}\",\"data\":{3}}}", ntf.DeviceToken, ntf.Identifier, ntf.Expiration, ntf);
  }
}
