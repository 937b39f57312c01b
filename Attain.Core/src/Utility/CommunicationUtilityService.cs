/*
 * Delivers notifications by SMTP email and by device push, and composes the operational alert
 * emails. SendNotification loads a stored event by id and fills the event's JSON data into its
 * template's {Key} placeholders. It then routes the event by type to SendMail or
 * PushNotificationInternal, writes the resulting NotificationSendingStatus back onto the event and
 * saves it. The public wrappers turn the same status into an EventStatus for callers. Each send
 * path reads its on/off switches and server details from REFSetting rows through Db on every call,
 * and reads site values through AttainSettings.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Core.Logging.Alerts;
using Attain.Core.Utility;
using Attain.Storage.Entities;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Text;
using System.Threading.Tasks;
using D = Attain.Storage.Entities;
using F = FirebaseNet.Messaging;
using M = FirebaseAdmin.Messaging;
using T = System.Type;
using U = Attain.Core.Contract.Misc.Utils;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(ICommunicationUtilityService), typeof(IUtilityService))]
    public class CommunicationUtilityService : UtilityService, ICommunicationUtilityService
    {
        #region Private Members

        /// <summary>
        /// Holds a factory rather than a settings object; the AttainSettings property calls
        /// Value.Get() through it on every access.
        /// </summary>
        ExportFactory<Core.Contract.Configuration.IAttainSettingsProvider> _attainSettingsProviderFactory;

        /// <summary>
        /// Shortcut property to get to AttainSettings Provider service
        /// </summary>
        Attain.Contract.AttainSettings AttainSettings => _attainSettingsProviderFactory.Value.Get();
        #endregion

        #region Constructor

        public CommunicationUtilityService(CoreDependencies coreDependencies, ExportFactory<Core.Contract.Configuration.IAttainSettingsProvider> attainSettingsProviderFactory)
            : base(coreDependencies)
        {
            _attainSettingsProviderFactory = attainSettingsProviderFactory;
        }
        #endregion

        #region ICommunicationUtilityService Implementation

        /// <summary>
        /// Sends notification
        /// </summary>
        /// <param name="eventId">Event id</param>
        public void SendNotification(int eventId)
        {
            // Only the first event with this id is used; an id with no row makes the method return
            // without logging or saving anything.
            var entity = Db.Set<D.SYSEventOld>().FirstOrDefault(x => x.Id == eventId);

            // Only the Sent status stops processing, so calling again for the same id never sends
            // twice. An event in Error or any other status is processed again.
            if (entity == null || entity.StatusRef == (int)EventStatus.Sent)
            {
                return;
            }

            // With a template, header and body are built from it. Without one, the raw Data
            // becomes the body and the header stays an empty string.
            var template = entity.Template;

            var header = "";

            var body = "";

            if (template != null)
            {
                // Data must be a JSON object. Json.NET yields each value as a dynamic, with nested
                // arrays and objects coming back as JSON tokens rather than typed models.
                var dtoBag = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(entity.Data);

                // Copy of dtoBag in which the ChangesList entry is replaced by a typed list; every
                // other value is copied unchanged.
                var dictionatry = new Dictionary<string, dynamic>();

                foreach (var key in dtoBag.Keys)
                {
                    if (key == "ChangesList")
                    {
                        // Workaround for an issue with deserializing the object
                        var newChangedListString = dtoBag[key].ToString();

                        //Remove all formatting before serialising the object to bring it back into a valid state
                        newChangedListString = newChangedListString.Replace("\r", "").Replace("\n", "").Replace("\t", "");

                        // Parsing the token's text a second time gives real UpdateChangeModel
                        // items, so the loop below can read ShowNewValue, FieldTitle, OldValue and
                        // NewValue on each change.
                        dictionatry.Add(key, JsonConvert.DeserializeObject<List<UpdateChangeModel>>(newChangedListString));
                    }
                    else
                    {
                        dictionatry.Add(key, dtoBag[key]);
                    }
                }

                // Header and body start as the template text, and each dictionary key then
                // rewrites them in turn.
                header = template.Header;

                body = template.Content;

                // Scratch string reused for every key; it is reset for each key, so no earlier
                // value leaks into a later placeholder.
                string changedValueTitles = "";

                foreach (var key in dictionatry.Keys)
                {
                    if (key == "ChangesList")
                    {
                        string changesHtmlList = "";

                        // dictionatry[key] is dynamic, so this foreach and the member reads on
                        // change are bound at run time against the UpdateChangeModel list built
                        // above.
                        foreach (var change in dictionatry[key])
                        {
                            // ShowNewValue selects the long form with old and new values;
                            // otherwise only OldValue follows the bold title. Every value passes
                            // through HtmlText, so markup in the data appears as text. Example:
                            // FieldTitle Phone, OldValue 1, NewValue 2 with ShowNewValue gives a
                            // spChangesLi item reading Phone: Phone updated from 1 to 2.
                            if (change.ShowNewValue)
                            {
                                changesHtmlList += $@"<li class=""spChangesLi""><b>{HtmlText(change.FieldTitle)}</b>: {HtmlText(change.FieldTitle)} updated from {HtmlText(change.OldValue)} to {HtmlText(change.NewValue)}</li>";
                            }
                            else
                            {
                                changesHtmlList += $@"<li class=""spChangesLi""><b>{HtmlText(change.FieldTitle)}</b>: {HtmlText(change.OldValue)}</li>";
                            }
                        }

                        // The change list goes into the body only, never into the header. An empty
                        // list removes the placeholder by inserting an empty string.
                        body = body.Replace("{" + key + "}", changesHtmlList);
                    }
                    else
                    {
                        // A null value becomes an empty string, so its placeholder is removed
                        // rather than left visible.
                        if (dictionatry[key] == null)
                        {
                            changedValueTitles = "";
                        }
                        else
                        {
                            // Convert.ToString on the dynamic value; for example, a JSON number 42
                            // becomes "42" and a JSON string is inserted as is.
                            changedValueTitles = Convert.ToString(dictionatry[key]);
                        }

                        // Placeholders take the form {Key} with the exact key. Replace is ordinal
                        // and case-sensitive and replaces every occurrence, and a placeholder with
                        // no matching key stays in the text.
                        header = header.Replace("{" + key + "}", changedValueTitles);
                        body = body.Replace("{" + key + "}", changedValueTitles);
                    }
                }
            }
            else
            {
                // With no template, the stored Data is sent verbatim as the body.
                body = entity.Data;
            }

            // Routing uses TypeRef. An event that is neither Mail nor Android, iOS or Web is left
            // untouched and nothing is saved.
            if (entity.TypeRef == (int)EventType.Mail)
            {
                // Receipient is used as the mail address here; in the push branch below the same
                // field is passed as the device target.
                var mailStatus = SendMail(entity.Receipient, entity.Sender, header, body);

                // SentMessage records the composed title and content only on success. For any
                // status other than the three handled here, StatusRef keeps its old value.
                if (mailStatus == NotificationSendingStatus.Success)
                {
                    entity.StatusRef = (int)EventStatus.Sent;
                    entity.SentMessage = $"Title: {header}; Content: {body}.";
                }
                else if (mailStatus == NotificationSendingStatus.Error)
                {
                    entity.StatusRef = (int)EventStatus.Error;
                }
                else if (mailStatus == NotificationSendingStatus.Disabled)
                {
                    entity.StatusRef = (int)EventStatus.EmailOff;
                }
                // Persists the status change on the same Db context that loaded the entity.
                Db.SaveChanges();
            }
            else if (entity.TypeRef == (int)EventType.Android || entity.TypeRef == (int)EventType.iOS || entity.TypeRef == (int)EventType.Web)
            {
                // The account id lets the push path count unread items for the badge. No account
                // unique id (Guid.Empty) and no extra data are passed, and the event type is
                // mapped to a device type first.
                var pushStatus = PushNotificationInternal(entity.AccountId, entity.Receipient, header, body, EventTypeToDevice((EventType)entity.TypeRef), Guid.Empty);

                if (pushStatus == NotificationSendingStatus.Success)
                {
                    entity.StatusRef = (int)EventStatus.Sent;
                    entity.SentMessage = $"Title: {header}; Content: {body}.";
                }
                else if (pushStatus == NotificationSendingStatus.Error)
                {
                    entity.StatusRef = (int)EventStatus.Error;
                }
                else if (pushStatus == NotificationSendingStatus.Disabled)
                {
                    entity.StatusRef = (int)EventStatus.PushOff;
                }

                Db.SaveChanges();
            }
        }

        /// <summary>
        /// Sends a bulk notification to users
        /// </summary>
        /// <param name="eventIds">Notification ids</param>
        public void SendNotifications(IList<int> eventIds)
        {
            // A null list is logged as an empty string, and the loop below then iterates nothing.
            var eventIdsStr = eventIds != null ? string.Join(", ", eventIds) : string.Empty;
            Log.Info($"Requested to send notifications to a list of users '{eventIdsStr}'.");

            var sw = new Stopwatch();
            sw.Start();

            // Events are sent one at a time in list order. An exception from one event is logged
            // and the loop moves on, so a bad event does not stop the rest of the batch.
            foreach (var eventId in eventIds ?? Enumerable.Empty<int>())
            {
                try
                {
                    SendNotification(eventId);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "{0}", ex.Message);
                }
            }

            sw.Stop();
            // One trace entry covers the elapsed time of the whole batch.
            Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
        }

        /// <summary>
        /// Sends email to a respective user
        /// </summary>
        /// <param name="to">Recepient's email</param>
        /// <param name="from">Sender's email</param>
        /// <param name="subject">Email subject</param>
        /// <param name="message">Email message</param>
        /// <param name="suppressTrace">Log tracing flag</param>
        public NotificationSendingStatus SendMail(string to, string from, string subject, string message, bool suppressTrace = false, bool highPriority = false, string replyTo = null)
        {
            // Up to three attempts with no delay between them. Only an exception causes another
            // attempt. Disabled and Success return at once, and after the third failed attempt the
            // method returns Error. Each attempt reloads every setting and builds a new client and
            // message.
            int attempt;
            for (attempt = 1; attempt <= 3; attempt++)
            {
                var sw = new Stopwatch();
                sw.Start();
                try
                {
                    // The content length is logged as -1 when message is null, so an absent body
                    // shows up in the log as distinct from an empty one.
                    Log.Info($"Requested to send email (attempt {attempt}) to='{to}', sub='{subject}', content len='{message?.Length ?? -1}'.");

                    // The global email switch is checked first. When it is off, the method returns
                    // Disabled without a trace entry, unlike the production-mode case below.
                    var emailNotificationsFlag = Db.Set<D.REFSetting>().GetSetting<bool>(x => x.EmailNotifications);

                    if (!emailNotificationsFlag)
                    {
                        return NotificationSendingStatus.Disabled;
                    }

                    // SendMailProductionMode has three meanings. "true" in any letter case sends
                    // to the real recipient; a value containing "@" redirects all mail to that
                    // value; anything else disables sending. Example: "TRUE" delivers to `to`,
                    // while "false" returns Disabled.
                    var prodFlag = AttainSettings.SendMailProductionMode;

                    if (prodFlag.ToLower() != "true" && !prodFlag.Contains("@"))
                    {
                        sw.Stop();
                        if (!suppressTrace)
                        {
                            Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
                        }
                        return NotificationSendingStatus.Disabled;
                    }

                    // MailMessage rejects a subject that contains line breaks, so CRLF, CR and LF
                    // are each turned into a space and the result is trimmed. Example:
                    // "Hello\r\nWorld" becomes "Hello World".
                    if (!string.IsNullOrWhiteSpace(subject))
                    {
                        subject = subject.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Trim();
                    }

                    // Redirect mode sends to the configured address instead of `to`. The original
                    // `to` still appears in error logs.
                    var recepient = prodFlag.Contains("@") ? prodFlag : to;

                    // Compares against the flag so that only redirected mail gets the extra log
                    // line.
                    if (recepient == prodFlag)
                    {
                        Log.Info($"Email (attempt {attempt}) redirected to='{recepient}', sub='{subject}', content len='{message?.Length ?? -1}'.");
                    }

                    // A null from falls back to the UpdatesEmail setting; an empty string is kept
                    // as given.
                    var sender = from ?? Db.Set<D.REFSetting>().GetSetting<string>(x => x.UpdatesEmail);
                    var emailServerUsername = Db.Set<D.REFSetting>().GetSetting<string>(x => x.EmailServerUsername);
                    var emailServerPassword = Db.Set<D.REFSetting>().GetSetting<string>(x => x.EmailServerPassword);

                    var cryptoKey = AttainSettings.CryptoSharedKey;
                    string emailServerPasswordValue = null;

                    try
                    {
                        // The stored SMTP password is decrypted with CryptoSharedKey before being
                        // used in the credentials.
                        emailServerPasswordValue = Attain.Contract.Misc.Crypto.DecryptStringAES(emailServerPassword, cryptoKey);
                    }
                    catch
                    {
                        emailServerPasswordValue = emailServerPassword;
                    }

                    // Both the message and the client are disposed when the try block ends,
                    // whether it returns or throws, so a retry always starts fresh.
                    using var smtpMessage = new MailMessage(sender, recepient);

                    // The port defaults to 25 when the setting is null. The initializer assigns
                    // Host before the TLS check below reads it.
                    using var smtpClient = new SmtpClient
                    {
                        Port = Db.Set<D.REFSetting>().GetSetting<int?>(x => x.EmailServerPort) ?? 25,
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        UseDefaultCredentials = false,
                        Credentials = new NetworkCredential(emailServerUsername, emailServerPasswordValue),
                        EnableSsl = Db.Set<D.REFSetting>().GetSetting<bool>(x => x.EmailServerSSL),
                        Host = Db.Set<D.REFSetting>().GetSetting<string>(x => x.EmailServerName),
                    };

                    // With the TLS setting on, the SPN that SmtpClient uses for
                    // extended-protection authentication becomes "STARTTLS/" followed by the
                    // configured host.
                    if (Db.Set<D.REFSetting>().GetSetting<bool>(x => x.EmailServerTLS))
                    {
                        smtpClient.TargetName = "STARTTLS/" + smtpClient.Host;
                    }

                    // add reply address to list
                    if (!string.IsNullOrWhiteSpace(replyTo) && replyTo.Contains("@"))
                    {
                        // A reply address is added only when it is non-blank and contains "@";
                        // otherwise no Reply-To is set.
                        smtpMessage.ReplyToList.Add(replyTo);
                    }

                    smtpMessage.Subject = subject;
                    smtpMessage.Body = message;
                    // The body is always sent as HTML, which matches the markup built by
                    // SendNotification and the alert templates.
                    smtpMessage.IsBodyHtml = true;

                    if (highPriority)
                    {
                        smtpMessage.Priority = MailPriority.High;
                    }

                    // Synchronous send. Any failure here goes to the catch and starts the next
                    // attempt.
                    smtpClient.Send(smtpMessage);

                    sw.Stop();
                    if (!suppressTrace)
                    {
                        Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
                    }
                    return NotificationSendingStatus.Success;
                }
                catch (Exception ex)
                {
                    // The failure is wrapped in SendErrorAlertException.
                    // IsAlertSuppressedForExceptionOfType excludes this type, so if it reaches
                    // SendErrorAlert(Exception), no alert mail is sent.
                    var sendErrorAlertException = new SendErrorAlertException($"Error trying to send an email (attempt {attempt}) to {to} (subject: {subject}).", ex);
                    Log.Error(sendErrorAlertException, sendErrorAlertException.Message);

                    sw.Stop();
                    if (!suppressTrace)
                    {
                        // The "_error" suffix keeps the timings of failed attempts apart from
                        // successful sends.
                        Log.TraceApi(GetType().Name, Utils.GetMethodName() + "_error", sw.Elapsed);
                    }
                }
            }

            // failed 3 times, time to give up
            return NotificationSendingStatus.Error;
        }

        /// <summary>
        /// Encodes a plain text value for inclusion in an HTML body
        /// </summary>
        /// <param name="value">Value to encode</param>
        /// <returns>HTML-encoded text</returns>
        private static string HtmlText(object value)
        {
            // Convert.ToString turns null into an empty string, and HtmlEncode escapes markup. For
            // example, "<b>" becomes "&lt;b&gt;".
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Converts EventType to DeviceType
        /// </summary>
        /// <param name="et">Event type</param>
        /// <returns>An instance of DeviceType</returns>
        DeviceType EventTypeToDevice(EventType et)
        {
            // Web events map to DeviceType.Windows, which PushNotificationInternal sends through
            // PushSharpNotifications rather than Firebase. Any other event type gives Unknown, and
            // PushNotificationInternal rejects Unknown as an error.
            if (et == EventType.Web)
            {
                return DeviceType.Windows;
            }
            else if (et == EventType.Android)
            {
                return DeviceType.Android;
            }
            else if (et == EventType.iOS)
            {
                return DeviceType.iOS;
            }

            return DeviceType.Unknown;
        }

        #endregion

        #region IUtilityService Implementation

        /// <inheritdoc />
        public EventStatus SendEmailNotification(
            string action,
            string recipient,
            string sender,
            string title,
            string content,
            string replyTo = null)
        {
            // Stays Created only if SendMail returns a status other than the three handled below.
            var result = EventStatus.Created;

            // Same mapping as in SendNotification: a disabled mail switch becomes EmailOff.
            var status = SendMail(recipient, sender, title, content, replyTo: replyTo);

            if (status == NotificationSendingStatus.Success)
            {
                result = EventStatus.Sent;
            }
            else if (status == NotificationSendingStatus.Error)
            {
                result = EventStatus.Error;
            }
            else if (status == NotificationSendingStatus.Disabled)
            {
                result = EventStatus.EmailOff;
            }

            return result;
        }

        /// <inheritdoc />
        public EventStatus PushNotification(
            string action,
            int accId,
            string recipient,
            string title,
            string content,
            DeviceType deviceType,
            Guid accountUniqueId,
            string data = null)
        {
            // Push mapping: a disabled push switch becomes PushOff, not EmailOff.
            var result = EventStatus.Created;
            var status = PushNotificationInternal(accId, recipient, title, content, deviceType, accountUniqueId, data);

            if (status == NotificationSendingStatus.Success)
            {
                result = EventStatus.Sent;
            }
            else if (status == NotificationSendingStatus.Error)
            {
                result = EventStatus.Error;
            }
            else if (status == NotificationSendingStatus.Disabled)
            {
                result = EventStatus.PushOff;
            }

            return result;
        }

        /// <summary>
        /// Sends push notifications to a respective user's device
        /// </summary>
        /// <param name="to">Recepient's device id</param>
        /// <param name="subject">Email subject</param>
        /// <param name="message">User's message</param>
        /// <param name="deviceType">Device type</param>
        NotificationSendingStatus PushNotificationInternal(
            int? receipientAccId,
            string to,
            string subject,
            string message,
            DeviceType deviceType,
            Guid accountUniqueId,
            string data = null)
        {
            // Returns Disabled, Success or Error. Success means the send was dispatched; for
            // Firebase devices it does not mean delivery was confirmed.
            Log.Info($"Requested to send a mobile notification to='{to}', sub='{subject}', content len='{message?.Length ?? -1}'.");

            var sw = new Stopwatch();
            sw.Start();

            try
            {
                // The global push switch is checked before any device work; when it is off, the
                // method returns with no trace entry.
                var pushEnabled = Db.Set<D.REFSetting>().GetSetting<bool>(x => x.PushNotifications);
                if (!pushEnabled)
                {
                    return NotificationSendingStatus.Disabled;
                }

                // Counts the recipient account's SYSNew rows whose Receipt is false. With no
                // account id the count is 0. Only the Windows branch passes it on as the badge
                // value.
                int unreadAlertsCount = receipientAccId != null ? Db.Set<D.SYSNew>().Count(x => x.AccountId == receipientAccId && x.Receipt == false) : 0;

                // Update device badge count
                if (deviceType == DeviceType.Windows)
                {
                    // Windows devices are served synchronously, so an exception here falls through
                    // to the outer catch and returns Error.
                    Utility.PushSharpNotifications.PushNotification(to, deviceType, subject, message, unreadAlertsCount);
                }
                else if (deviceType == DeviceType.Android || deviceType == DeviceType.iOS || deviceType == DeviceType.WebBrowser)
                {
                    var fcmServerKey = Db.Set<D.REFSetting>().GetSetting<string>(x => x.FcmServerKey);
                    F.INotification notification;
                    if (deviceType == DeviceType.Android)
                    {
                        notification = new F.AndroidNotification()
                        {
                            Body = message,
                            Title = subject,
                        };
                    }
                    else if (deviceType == DeviceType.iOS)
                    {
                        notification = new F.IOSNotification()
                        {
                            Body = message,
                            Title = subject,
                        };
                    }
                    else if (deviceType == DeviceType.WebBrowser)
                    {
                        // SiteLink must parse as an absolute URI or this throws, and the outer
                        // catch then returns Error. Only its host is used, always with https.
                        var siteUri = new Uri(AttainSettings.SiteLink);
                        // Without data, a click opens the achievements list under /v2 on the site
                        // host.
                        var cAction = data != null ? $"https://{siteUri.Host}/v2{E2M.GetNotificationTileAction(data, true).Layout}" : $"https://{siteUri.Host}/v2/Achievements/List";
                        notification = new Configuration.WebBrowserNotification()
                        {
                            Body = message,
                            Title = subject,
                            Icon = $"https://{siteUri.Host}/content/help/sp_icon.png",
                            ClickAction = cAction,
                            Tag = accountUniqueId.ToString() + subject //It could be that once the browser closes that the notifications are no longer shared, we'll make the tags unique between notifications for the moment.
                        };
                    }
                    else
                    {
                        throw new Exception("Unknown device type.");
                    }

                    // setting up the AttainTask with the context account to send the notification (which needs an account context during the firebase call)
                    AttainTask.RunWithContext(AccountContext, async () =>
                    {
                        // Push failures are caught inside this lambda and only logged, so they
                        // never turn the returned status into Error.
                        try
                        {
                            await Utility.FirebaseNotifications.Push(to, notification, accountUniqueId);
                        }
                        catch (Exception ex)
                        {
                            // When trying to send to a device which Firebase doesn't recognise (when we've sent an invalid token), clean up the device registration record
                            if (ex.InnerException is M.FirebaseMessagingException innerEx)
                            {
                                // NotFound or Unregistered means Firebase does not know the token,
                                // so its device registration is cleaned up. Any other
                                // FirebaseMessagingException is just logged, and an exception
                                // whose inner exception is of another type takes the last branch.
                                if (innerEx.ErrorCode == FirebaseAdmin.ErrorCode.NotFound
                                    || innerEx.MessagingErrorCode == M.MessagingErrorCode.Unregistered)
                                {
                                    Log?.Warning($"Attempt to send push notification using token '{to}' to device Messaging Service does not recognize (errorCode: {innerEx.ErrorCode}, messagingErrorCode: {innerEx.MessagingErrorCode}).");

                                    try
                                    {
                                        // A failed cleanup gets its own log entry and does not
                                        // stop the handler.
                                        await Utility.Notifications.CleanupExpiredDeviceAsync(to);
                                    }
                                    catch (Exception cleanupEx)
                                    {
                                        Log?.Error(cleanupEx, $"Error on async thread when trying to remove unrecognized mobile device token '{to}'.");
                                    }
                                }
                                else
                                {
                                    Log?.Error(ex, $"FirebaseAdmin error on async thread when trying to send push notification to {to} (subject: {subject}).");
                                }
                            }
                            else
                            {
                                Log?.Error(ex, $"Error on async thread when trying to send push notification to {to} (subject: {subject}).");
                            }
                        }
                    });
                }
                else
                {
                    // Device types other than Windows, Android, iOS and WebBrowser, such as
                    // Unknown from EventTypeToDevice, end here and come back as Error from the
                    // catch below.
                    throw new Exception("Unknown device type.");
                }

                sw.Stop();
                Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
                return NotificationSendingStatus.Success;
            }
            catch (Exception ex)
            {
                // The error path logs but records no trace timing.
                Log.Error(ex, $"Error trying to send a mobile notification to {to} (subject: {subject}).");
                sw.Stop();
                return NotificationSendingStatus.Error;
            }
        }

        /// <inheritdoc />
        /// Data can be used with Windows & Android device types only
        public EventStatus PushSilentBadge(string deviceToken, DeviceType deviceType, string title, string content, int newsId, int count, Guid accountUniqueId, IDictionary<string, string> data = null)
        {
            // Same status mapping as PushNotification, with Disabled becoming PushOff.
            var result = EventStatus.Created;
            var status = PushSilentBadgeInternal(deviceToken, deviceType, title, content, newsId, count, accountUniqueId, data);

            if (status == NotificationSendingStatus.Success)
            {
                result = EventStatus.Sent;
            }
            else if (status == NotificationSendingStatus.Error)
            {
                result = EventStatus.Error;
            }
            else if (status == NotificationSendingStatus.Disabled)
            {
                result = EventStatus.PushOff;
            }

            return result;
        }

        /// <inheritdoc />
        private NotificationSendingStatus PushSilentBadgeInternal(
            string deviceToken,
            DeviceType deviceType,
            string title,
            string content,
            int newsId,
            int count,
            Guid accountUniqueId,
            IDictionary<string, string> data = null)
        {
            Log.Info("Requested to send a silent notification to device token: " + deviceToken + ".");

            var sw = new Stopwatch();
            sw.Start();

            Db.Set<D.REFSetting>().GetSetting<string>(x => x.FcmServerKey);
            try
            {
                // The push switch is checked inside the try, so a failed settings read returns
                // Error rather than throwing.
                var pushEnabled = Db.Set<D.REFSetting>().GetSetting<bool>(x => x.PushNotifications);
                if (!pushEnabled)
                {
                    return NotificationSendingStatus.Disabled;
                }

                // Firebase device types are sent on a separate task that this method never waits
                // for. It returns Success at once, and send errors only reach the log.
                if (deviceType == DeviceType.iOS || deviceType == DeviceType.Android || deviceType == DeviceType.WebBrowser)
                {
                    // The async lambda runs as a plain action on the started Task, so the Task
                    // finishes at the lambda's first await; its try/catch is what keeps errors
                    // from escaping.
                    var task = new Task(async () =>
                    {
                        try
                        {
                            await Utility.FirebaseNotifications.PushSilentData(deviceToken, title, content, newsId, count, accountUniqueId, deviceType, data);
                        }
                        catch (Exception ex)
                        {
                            Log?.Error(ex, "Error on async thread when trying to send a silent notification to device token: " + deviceToken + ".");
                        }
                    });
                    task.Start();
                }
                else if (deviceType == DeviceType.Windows)
                {
                    // For Windows devices, an empty or null title sends a badge-only update with
                    // count. Otherwise a visible notification with the same count is sent. Device
                    // types not listed here send nothing and still report Success.
                    if (string.IsNullOrEmpty(title))
                    {
                        Utility.PushSharpNotifications.PushSilentBadge(deviceToken, deviceType, count);
                    }
                    else
                    {
                        Utility.PushSharpNotifications.PushNotification(deviceToken, deviceType, title, content, count);
                    }
                }

                sw.Stop();
                Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
                return NotificationSendingStatus.Success;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error to send a silent notification to device token: " + deviceToken + ".");
                sw.Stop();
                return NotificationSendingStatus.Error;
            }
        }

        /// <summary>
        /// Synchro IOS badge via silent alerts
        /// </summary>
        /// <param name="alertIds">List of alert ids</param>
        public void SynchroBadge(IList<int> alertIds)
        {
            // Each listed alert gets one silent badge push built from its own account's unread
            // items.
            Log.Info("Requested to send a badge synchro for alert ids: " + string.Join(",", alertIds));

            var sw = new Stopwatch();
            sw.Start();

            // ToList loads all matching alerts before the loop, so the per-alert queries below run
            // against a closed result set. Ids with no row are silently skipped.
            foreach (var alert in Db.Set<SYSAlert>().Where(x => alertIds.Contains(x.Id)).ToList())
            {
                // One alert's failure is logged and the loop continues with the next alert. The
                // status returned by PushSilentBadge is not checked.
                try
                {
                    // fetching unread news alert ids for notification.Count value
                    var unreadAlertIds = Db.Set<SYSNew>().Where(x => x.AccountId == alert.AccountId && !x.Receipt)
                                                         .Select(x => x.Id).ToList();

                    // Assemble serialized list of alert Id's
                    var unreadAlertIdsSerialized = JsonConvert.SerializeObject(unreadAlertIds);

                    // The unread SYSNew ids go out as a JSON array, for example [4,9] for ids 4
                    // and 9. Null title and content send Windows devices down the badge-only path,
                    // and the badge number comes from the alert's Count.
                    var data = new Dictionary<string, string> { { "VisibleNotificationIDs", unreadAlertIdsSerialized } };

                    // sending silent notification to a single recepient
                    PushSilentBadge(alert.Device.Token, alert.Device.Type, null, null, 0, alert.Count, alert.Account.UniqueId, data);
                }
                catch (Exception e)
                {
                    Log.Error(e, $"Error to send a badge alert for alert id: {alert.Id}");

                    sw.Stop();
                }
            }

            sw.Stop();
            Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
        }

        /// <summary>
        /// Gets performance alert thresholds from configuration store
        /// </summary>
        /// <returns>Thresholds or defaults if error</returns>
        public Core.Contract.Configuration.ThresholdStore GetPerformanceThresholds()
        {
            // Reads the threshold store from settings and may overwrite the catch-all entry with
            // the system-wide threshold.
            Core.Contract.Configuration.ThresholdStore thresholds;
            try
            {
                // The setting string goes through ThresholdStore's explicit conversion. A null
                // result uses Defaults, and any exception also uses Defaults with a warning
                // logged.
                thresholds = (Core.Contract.Configuration.ThresholdStore)Db.Set<D.REFSetting>().GetSetting<string>(x => x.PerformanceAlertThresholdStore) ?? Core.Contract.Configuration.ThresholdStore.Defaults;
            }
            catch (Exception e)
            {
                thresholds = Core.Contract.Configuration.ThresholdStore.Defaults;
                Log.Warning("Error reading Performance Alert Threshold Configuration, using Defaults. Cause: " + e.Message + ", " + e.StackTrace);
            }

            var systemThreshold = Db.Set<D.REFSetting>().GetSetting<int>(x => x.PerformanceAlertThreshold);

            // A positive PerformanceAlertThreshold overrides the threshold of the "*"/"*" entry.
            // Zero or a negative value leaves the store unchanged.
            if (systemThreshold > 0)
            {
                // Either indexer step may yield null; the update only happens when both levels
                // exist.
                var method = thresholds["*"]?["*"];
                if (method != null)
                {
                    method.Threshold = systemThreshold;
                }
            }

            return thresholds;
        }

        /// <summary>
        /// Composes and sends a performance alert email
        /// </summary>
        /// <param name="frontend">Name of requesting frontend</param>
        /// <param name="remoteAddress">Requesting IP address</param>
        /// <param name="userAgent">Requesting device user agent</param>
        /// <param name="time">Current time when requested</param>
        /// <param name="accountId">Requesting account id or null</param>
        /// <param name="proxyId">Requesting proxy id or null for scheduled tasks</param>
        /// <param name="correlationId">Correlation identifier for grouping events of the same type and the same performance</param>
        /// <param name="suppressed">Number of suppressed errors that this alert is representing from the given time window</param>
        public void SendMailAlert(
            int layer, string component, string method, TimeSpan performance,
            string frontend, string remoteAddress, string userAgent, DateTime time,
            int? accountId, int? proxyId, Guid? correlationId = null, int suppressed = 0)
        {
            // Every step, including the mail send, runs inside the scope entered for
            // correlationId, and the scope is left when the using block ends.
            using (AlertScope.Enter(correlationId))
            {
                try
                {
                    var thresholds = GetPerformanceThresholds();
                    // Lookup by component first, then by method. An absent component or method
                    // makes the value null, which the check below treats as "send nothing".
                    var methodThresholds = thresholds[component]?[method];

                    // No mail is sent when there is no entry, the entry is muted, or the duration
                    // is under the threshold in milliseconds. Example: with threshold 2000, a 1.5
                    // s call (1500 ms) is skipped and a 2.5 s call sends.
                    if (methodThresholds == null || methodThresholds.Mute || performance.TotalMilliseconds < methodThresholds.Threshold)
                    {
                        return;
                    }

                    Log.Info("Requested performance alert email.");

                    var sw = new Stopwatch();
                    sw.Start();

                    // Performance and error alerts share the recipient configured as
                    // PerformanceAlertEmail.
                    var recipient = Db.Set<D.REFSetting>().GetSetting<string>(x => x.PerformanceAlertEmail);

                    var tplInternalId = "Performance-Alert-Simple";

                    // If no template has this internal ref, the Header access below throws, and
                    // the catch logs it without sending.
                    var template = Db.Set<D.REFTemplate>().FirstOrDefault(x => x.InternalRef == tplInternalId);

                    // Each field takes one HTML line. The correlation and suppressed-count lines
                    // come from AlertDescriptions, the latter worded for this component and method
                    // over AlertGate.DefaultWindow.
                    var alertDescription = $"Layer: {layer}<br/>"
                                         + $"Component: {component}<br/>"
                                         + $"Method: {method}<br/>"
                                         + $"Performance: {performance}<br/>"
                                         + $"Remote Address: {remoteAddress}<br/>"
                                         + $"User Agent: {userAgent}<br/>"
                                         + $"Time: {time}<br/>"
                                         + $"Frontend: {frontend}<br/>"
                                         + $"Account ID: {accountId}<br/>"
                                         + $"Proxy ID: {proxyId}<br/>"
                                         + AlertDescriptions.CorrelationLine(correlationId)
                                         + AlertDescriptions.SuppressedLine(suppressed, $"slow calls of {component}.{method}", AlertGate.DefaultWindow);
                    // The site name is the first organisation's title, or "(unknown site)" when
                    // there is none.
                    var siteName = Db.Set<D.COROrg>().FirstOrDefault()?.Title ?? "(unknown site)";

                    var header = template.Header.Replace("{SiteName}", siteName);

                    // The template placeholders are {SiteName}, {SiteID}, {AlertDescription} and
                    // {Year}; {Year} is the current UTC year.
                    var body = template.Content
                        .Replace("{SiteName}", siteName)
                        .Replace("{SiteID}", AttainSettings.SiteGuid.ToString())
                        .Replace("{AlertDescription}", alertDescription)
                        .Replace("{Year}", $"{DateTime.UtcNow.Year}");

                    // Trace is suppressed for this send and the returned status is ignored;
                    // SendMail still makes its own three attempts.
                    SendMail(recipient, null, header, body, true);

                    sw.Stop();

                    // The logged elapsed time covers template loading and the mail send, including
                    // any retries.
                    var info = "Component:" + component + ";Method:" + method + ";Timespan:" + sw.Elapsed + ";Properties:" + alertDescription;
                    Log.Info(info);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error trying to send a performance alert.");
                }
            }
        }

        /// <summary>
        /// Composes and sends an error alert email
        /// </summary>
        /// <param name="alertDescription">Alert description</param>
        /// <param name="correlationId">Correlation identifier for grouping events</param>
        public void SendErrorAlert(string alertDescription, Guid? correlationId = null)
        {
            // Same template flow as SendMailAlert but with no threshold gate, so every call
            // attempts a mail.
            using (AlertScope.Enter(correlationId))
            {
                try
                {
                    Log.Info("Requested error alert email.");

                    var sw = new Stopwatch();
                    sw.Start();

                    // Uses the same recipient setting as performance alerts.
                    var recipient = Db.Set<D.REFSetting>().GetSetting<string>(x => x.PerformanceAlertEmail);

                    var tplInternalId = "Error-Alert-Simple";

                    // A missing template throws at the Header access, and the catch only logs it.
                    var template = Db.Set<D.REFTemplate>().FirstOrDefault(x => x.InternalRef == tplInternalId);

                    var siteName = Db.Set<D.COROrg>().FirstOrDefault()?.Title ?? "(unknown site)";

                    var header = template.Header.Replace("{SiteName}", siteName);

                    var body = template.Content.Replace("{SiteName}", siteName)
                                               .Replace("{SiteID}", AttainSettings.SiteGuid.ToString())
                                               .Replace("{AlertDescription}", alertDescription)
                                               .Replace("{Year}", $"{DateTime.UtcNow.Year}");

                    // Error alerts are the only alert mails sent with high priority; trace is
                    // suppressed inside SendMail.
                    SendMail(recipient, null, header, body, true, true);

                    sw.Stop();
                    // Uses fixed names for the trace entry instead of GetMethodName.
                    Log.TraceApi(nameof(CommunicationUtilityService), "SendErrorAlert", sw.Elapsed);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error trying to send an error alert: '" + ex.Message + "'.");
                }
            }
        }

        /// <summary>
        /// Whether to suppress the daemon alert for a given exception
        /// </summary>
        /// <param name="exceptionType">Type of exception</param>
        /// <returns>True if suppressed</returns>
        private bool IsAlertSuppressedForExceptionOfType(Type exceptionType)
        {
            // Both SendErrorAlert(Exception...) overloads pass error?.GetType(), so a null error
            // throws ArgumentNullException here before any mail work.
            if (exceptionType == null)
            {
                throw new ArgumentNullException(nameof(exceptionType));
            }
            // IsAssignableFrom also matches subclasses, so any exception derived from these three
            // types is suppressed too.
            return typeof(ValidationException).IsAssignableFrom(exceptionType)
                || typeof(SendErrorAlertException).IsAssignableFrom(exceptionType)
                || typeof(MutedAlertException).IsAssignableFrom(exceptionType);
        }

        /// <summary>
        /// Composes and sends an error alert email with SendErrorAlert
        /// </summary>
        /// <param name="error">Error exception</param>
        public void SendErrorAlert(Exception error)
        {
            // Validation failures, mail-send failures and muted alerts produce no alert mail.
            if (IsAlertSuppressedForExceptionOfType(error?.GetType()))
            {
                return;
            }

            // The description is the exception chain, and no correlation id is passed.
            SendErrorAlert(AlertDescriptions.ExceptionChain(error));
        }

        /// <inheritdoc />
        public void SendErrorAlert(Exception error,
            string level, string frontend, string remoteAddress, string userAgent, DateTime time, int? accountId, int? proxyId)
        {
            // Same suppression rule as the single-argument overload.
            if (IsAlertSuppressedForExceptionOfType(error?.GetType()))
            {
                return;
            }
            // The description combines the exception with the request context: level, frontend,
            // address, agent, time, account and proxy.
            string alertDescription = AlertDescriptions.ForError(error, level,
                frontend, remoteAddress, userAgent, time, accountId, proxyId);

            SendErrorAlert(alertDescription);
        }

        /// <summary>
        /// Composes and sends an error alert email with no related to backend job
        /// </summary>
        /// <param name="errors">Errors collection</param>
        public void SendErrorAlertNoJob(ICollection<string> errors)
        {
            // Unlike SendErrorAlert, this runs without an AlertScope, so no correlation id is
            // attached.
            try
            {
                Log.Info("Requested error alert email.");

                var sw = new Stopwatch();
                sw.Start();

                // Uses the same recipient and the same Error-Alert-Simple template as
                // SendErrorAlert.
                var recipient = Db.Set<D.REFSetting>().GetSetting<string>(x => x.PerformanceAlertEmail);

                var tplInternalId = "Error-Alert-Simple";

                var template = Db.Set<D.REFTemplate>().FirstOrDefault(x => x.InternalRef == tplInternalId);

                var builder = new StringBuilder();

                // Each error becomes its own line in the description. A null collection throws
                // here, and the catch logs it without sending.
                foreach (var error in errors)
                {
                    builder.AppendLine(error);
                }

                var siteName = Db.Set<D.COROrg>().FirstOrDefault()?.Title ?? "(unknown site)";

                var header = template.Header.Replace("{SiteName}", siteName);

                var body = template.Content.Replace("{SiteName}", siteName)
                                           .Replace("{SiteID}", AttainSettings.SiteGuid.ToString())
                                           .Replace("{AlertDescription}", builder.ToString())
                                           .Replace("{Year}", $"{DateTime.UtcNow.Year}");

                // Normal priority with trace suppressed; this differs from SendErrorAlert, which
                // marks its mail high priority.
                SendMail(recipient, null, header, body, true);

                sw.Stop();
                Log.TraceApi(nameof(CommunicationUtilityService), "SendErrorAlertNoJob", sw.Elapsed);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error trying to send an error alert: '" + ex.Message + "'.");
            }
        }

        /// <summary>
        /// Sends a silent badge notification test
        /// </summary>
        /// <param name="token">Registered device token</param>
        /// <param name="count">Badge count</param>
        /// <param name="deviceType">Device type</param>
        public void SendMobileBadgeAlertsTest(string token, DeviceType deviceType, int count)
        {
            // Test helper: sends a silent badge through Firebase without checking the push switch.
            Log.Info("Requested SendMobileBadgeAlertsTest.");
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                Db.Set<D.REFSetting>().GetSetting<string>(x => x.FcmServerKey);
                // Uses the signed-in account's unique id when the context has one, otherwise
                // Guid.Empty.
                var accountUniqueId = AccountContext?.Service?.Get()?.UniqueId ?? Guid.Empty;

                // Send test messages
                var task = new Task(async () =>
                {
                    try
                    {
                        await Utility.FirebaseNotifications.PushSilentBadge(token, count, accountUniqueId, deviceType);
                    }
                    catch (Exception ex)
                    {
                        Log?.Error(ex, "Error SendMobileBadgeAlertsTest.");
                    }
                });
                // The task starts and the method does not wait for it, so the trace measures only
                // the dispatch and send errors only reach the log.
                task.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error SendMobileBadgeAlertsTest.");
                sw.Stop();
            }

            // The trace is written on both paths, after the error path has already stopped the
            // stopwatch.
            sw.Stop();
            Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
        }

        /// <summary>
        /// Sends a silent badge notification test using PushSharp
        /// </summary>
        /// <param name="token">Registered device token</param>
        /// <param name="deviceType">Device type</param>
        /// <param name="count">Badge count</param>
        public void SendMobilePushSharpBadgeAlertsTest(string token, DeviceType deviceType, int count)
        {
            Log.Info("Requested SendMobilePushSharpBadgeAlertsTest.");
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                Utility.PushSharpNotifications.PushSilentBadge(token, deviceType, count);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error SendMobilePushSharpBadgeAlertsTest.");
                sw.Stop();
            }

            sw.Stop();
            Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
        }

        /// <summary>
        /// Sends a mobile notification
        /// </summary>
        /// <param name="to">Recipient</param>
        /// <param name="subject">Subject</param>
        /// <param name="message">Meassage</param>
        /// <param name="count">Unread newsitems count</param>
        public void SendMobileNotificationTest(string to, string subject, string message, int count, DeviceType deviceType)
        {
            // Test helper for visible Firebase notifications; Android and iOS are the only device
            // types accepted.
            Log.Info("Requested SendMobileNotificationTest.");
            var sw = new Stopwatch();
            sw.Start();
            var fcmServerKey = Db.Set<D.REFSetting>().GetSetting<string>(x => x.FcmServerKey);

            F.INotification notification;

            try
            {
                // The caller's count is passed straight through as the unread count.
                var unreadCount = count;

                if (deviceType == DeviceType.Android)
                {
                    notification = new F.AndroidNotification()
                    {
                        Body = message,
                        Title = subject,
                    };
                }
                else if (deviceType == DeviceType.iOS)
                {
                    notification = new F.IOSNotification()
                    {
                        Body = message,
                        Title = subject,
                    };
                }
                else
                {
                    // Any other device type, WebBrowser included, is logged as an error and
                    // nothing is sent.
                    throw new Exception("Unknown device type.");
                }

                // Reads the account from AccountContext.Current, falling back to Guid.Empty.
                var accountUniqueId = AccountContext?.Current?.UniqueId ?? Guid.Empty;
                // Sent on an unawaited task; a Firebase failure is logged from inside the task
                // only.
                var task = new Task(async () =>
                {
                    try
                    {
                        await Utility.FirebaseNotifications.Push(to, notification, unreadCount, accountUniqueId);
                    }
                    catch (Exception ex)
                    {
                        Log?.Error(ex, "Error SendMobileNotificationTest.");
                    }
                });
                task.Start();
                sw.Stop();
                Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error SendMobileNotificationTest.");
                sw.Stop();
            }
        }

        /// <summary>
        /// Test helper for PushSharpNotifications. It runs synchronously, and the trace is written
        /// only when the send succeeds.
        /// </summary>
        public void SendPushSharpNotificationTest(string to, string subject, string message, int count, DeviceType deviceType)
        {
            Log.Info("Requested SendPushSharpNotificationTest.");
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                // No push-switch check here, so it sends even when push is disabled in settings.
                Utility.PushSharpNotifications.PushNotification(to, deviceType, subject, message, count);

                sw.Stop();
                Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error SendPushSharpNotificationTest.");
                sw.Stop();
            }
        }

        /// <summary>
        /// Sends badge data for the given categories. A visible notification goes with it only when
        /// sysNotification has a known title and body.
        /// </summary>
        public void SendMobileRefreshNotifications(string to, Guid accountUniqueId, List<string> categories, SYSNotification sysNotification, DeviceType deviceType)
        {
            Log.Info($"Requested sending mobile notification for refreshing notifications content for device {to}.");
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                Db.Set<D.REFSetting>().GetSetting<string>(x => x.FcmServerKey);

                var categoriesJson = JsonConvert.SerializeObject(categories); // The Mobile app will parse this Json back into a List
                // Stays null unless a title and body can be built, and null makes the push
                // data-only.
                F.INotification notification = null;
                if (sysNotification is not null)
                {
                    // Title and body templates are looked up by the notification's InternalRef. An
                    // unknown ref leaves them null, and no visible notification is built.
                    var title = NotificationsUtilityService.NotificationTileCategories.ContainsKey(sysNotification.InternalRef) ? NotificationsUtilityService.NotificationTileCategories[sysNotification.InternalRef] : null;
                    var body = NotificationsUtilityService.NotificationTileTemplates.ContainsKey(sysNotification.InternalRef) ? NotificationsUtilityService.NotificationTileTemplates[sysNotification.InternalRef] : null;
                    if (!string.IsNullOrEmpty(body))
                    {
                        // {n} becomes the count and {s} becomes "s" only when the count is above
                        // 1. Example: Count 3 gives "3" and "s"; Count 1 gives "1" and "".
                        body = body.Replace("{n}", sysNotification.Count.ToString())
                                    .Replace("{s}", sysNotification.Count > 1 ? "s" : "");
                    }
                    if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(body))
                    {
                        // Web browsers get a web notification whose click action comes from the
                        // favorites map, or is null when the ref is absent there.
                        if (deviceType == DeviceType.WebBrowser)
                        {
                            var siteUri = new Uri(AttainSettings.SiteLink);
                            var cAction = NotificationsUtilityService.NotificationTileFavorites.ContainsKey(sysNotification.InternalRef) ? $"https://{siteUri.Host}/{NotificationsUtilityService.NotificationTileFavorites[sysNotification.InternalRef]}" : null;
                            notification = new Configuration.WebBrowserNotification()
                            {
                                ClickAction = cAction,
                                Body = body,
                                Title = title,
                                Icon = $"https://{siteUri.Host}/content/help/sp_icon.png",
                                Tag = sysNotification.InternalRef
                            };
                        }
                        else
                        {
                            // Every non-browser device, including iOS, gets the Android-style
                            // notification with icon ic_default. The InternalRef is used as its
                            // tag.
                            notification = new F.AndroidNotification()
                            {
                                Body = body,
                                Title = title,
                                Icon = "ic_default",
                                Tag = sysNotification.InternalRef
                            };
                        }
                    }
                }

                // The badge is the number of categories; for example, three categories give "3".
                // The list itself travels as the JSON built above.
                var data = new Dictionary<string, string>
                {
                    { "Badge", categories.Count.ToString() },
                    { "BadgeCategories", categoriesJson }
                };

                // The returned value is not used; errors thrown here are caught and logged below.
                Utility.FirebaseNotifications.PushRefreshNotifications(to, accountUniqueId, data, notification);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error SendMobileRefreshNotifications.");
            }
            finally
            {
                // The finally block writes the trace on both success and failure.
                sw.Stop();
                Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            }
        }

        /// <summary>
        /// Sends a notification to instruct a sync of reference data on mobile
        /// </summary>
        /// <param name="to">Recepient</param>
        /// <param name="accountUniqueId">Account unique ID</param>
        public void SendMobileSyncReferenceData(string to, Guid accountUniqueId)
        {
            Log.Info($"Requested sending mobile notification for sync of reference data for device {to}.");
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                Db.Set<D.REFSetting>().GetSetting<string>(x => x.FcmServerKey);

                // Silent push telling the device to resync reference data; errors are only logged.
                Utility.FirebaseNotifications.PushSilentReferenceDataSync(to, accountUniqueId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error SendMobileSyncReferenceData.");
            }
            finally
            {
                sw.Stop();
                Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            }
        }

        /// <summary>
        /// Sends a notification to instruct a sync of customer data (savings journal entry, Ensure sync) on mobile
        /// </summary>
        /// <param name="to">Recepient</param>
        /// <param name="accountUniqueId">Account unique ID</param>
        public void SendMobileSyncCustomerData(string to, Guid accountUniqueId)
        {
            Log.Info($"Requested sending mobile notification for sync of customer data for device {to}, account UID='{accountUniqueId}'.");
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                Db.Set<D.REFSetting>().GetSetting<string>(x => x.FcmServerKey);

                // Silent push telling the device to resync customer data for this account.
                Utility.FirebaseNotifications.PushSilentSync(to, accountUniqueId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error SendMobilePurgeCustomerData.");
            }
            finally
            {
                sw.Stop();
                Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            }
        }

        /// <summary>
        /// Sends a notification to instruct a purge of customer data (tecord, ensure copy) on mobile
        /// </summary>
        /// <param name="to">Recepient</param>
        /// <param name="accountUniqueId">Account unique ID</param>
        public void SendMobilePurgeCustomerData(string to, Guid accountUniqueId)
        {
            Log.Info($"Requested sending mobile notification for purge of customer data for device {to}, account UID='{accountUniqueId}'.");
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                Db.Set<D.REFSetting>().GetSetting<string>(x => x.FcmServerKey);

                // Passing false limits the purge to customer data; SendMobilePurgeAccount passes
                // true to purge the whole account.
                Utility.FirebaseNotifications.PushSilentPurge(to, accountUniqueId, false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error SendMobilePurgeCustomerData.");
            }
            finally
            {
                sw.Stop();
                Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            }
        }

        /// <summary>
        /// Sends a notification to instruct a purge of an account (tecord, ensure copy, login credentials) on mobile.
        /// Only affects the specified account.
        /// </summary>
        /// <param name="to">Recepient</param>
        /// <param name="accountUniqueId">Account unique ID to purge from device</param>
        public void SendMobilePurgeAccount(string to, Guid accountUniqueId)
        {
            Log.Info($"Requested sending mobile notification for purge of an account UID='{accountUniqueId}' to device {to}.");
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                Db.Set<D.REFSetting>().GetSetting<string>(x => x.FcmServerKey);

                // Passing true also purges the account itself from the device, as described in the
                // summary above.
                Utility.FirebaseNotifications.PushSilentPurge(to, accountUniqueId, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error SendMobilePurgeAccount.");
            }
            finally
            {
                sw.Stop();
                Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            }
        }

        /// <summary>
        /// Sends a notification to instruct refreshing specific Chat content
        /// for the given device
        /// </summary>
        /// <param name="to">Recepient</param>
        /// <param name="accountUniqueId">Account unique ID</param>
        /// <param name="chatId">chat id to refresh</param>
        /// <param name="achId">achievement id to refresh</param>
        [LogBefore("sending mobile notification for refreshing notifications content for device '{to}'.")]
        public void SendMobileRefreshChat(string to, Guid accountUniqueId, string chatId, int achId)
        {
            // No stopwatch or trace entry here, unlike the other methods; failures are only
            // logged.
            try
            {
                Db.Set<D.REFSetting>().GetSetting<string>(x => x.FcmServerKey);

                // The chat id and achievement id are forwarded unchanged together with the account
                // id.
                Utility.FirebaseNotifications.PushSilentRefreshChat(to, chatId, achId, accountUniqueId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error SendMobileRefresChat.");
            }
        }

        /// <summary>
        /// Silent push asking the device to refresh its cached achievements.
        /// </summary>
        public void SendMobileRefreshAchCache(string to, Guid accountUniqueId, int[] achIds, bool allDetail)
        {
            Log.Info($"Requested sending mobile notification for refreshing cached achievements for device {to}.");
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                Db.Set<D.REFSetting>().GetSetting<string>(x => x.FcmServerKey);

                // achIds and allDetail are passed through as given, with no checks here.
                Utility.FirebaseNotifications.PushSilentAchSync(to, achIds, allDetail, accountUniqueId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error SendMobileRefreshAchCache.");
            }
            finally
            {
                sw.Stop();
                Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            }
        }

        #endregion
    }
}
