/*
 * Sends Firebase Cloud Messaging pushes to a single device token. Some are visible notifications;
 * others are silent data-only messages that tell the client app to update its badge, sync, purge
 * or refresh. Every public method builds a Message whose Data dictionary holds a UTC timestamp,
 * the remote account id and one or more flag keys. It attaches one of the shared static
 * Android/APNs configs and hands the message to the same lazily created FirebaseMessaging client.
 * That client is built on the first send from a credential JSON stored in the settings table, so
 * nothing is read or created until a push is made. Any failure, including client creation, reaches
 * the caller as an Exception whose message names the method, with the original kept as the inner
 * exception.
 */
using FirebaseAdmin;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract.Enums;
using Attain.Core.Configuration;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using INotification = FirebaseNet.Messaging.INotification;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Storage.Entities;



namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IFirebaseAdminUtilityService), typeof(IUtilityService))]
    public class FirebaseAdminService : AttainModuleService, IFirebaseAdminUtilityService
    {
        /// <summary>
        /// Holds the messaging client for this service instance; it is created on first use of
        /// Messaging, so each service instance that sends builds its own FirebaseApp.
        /// </summary>
        private readonly Lazy<FirebaseMessaging> _lazyMessaging;

        private FirebaseMessaging Messaging => _lazyMessaging.Value;
        
        public FirebaseAdminService(CoreDependencies coreDependencies)
            : base(coreDependencies)
        {
            // PublicationOnly means a factory that throws is not cached, so the next access to
            // Messaging runs it again and a bad credential setting can be corrected without
            // recreating the service. It also lets concurrent first callers each run the factory,
            // with only one result kept.
            _lazyMessaging = new Lazy<FirebaseMessaging>(() =>
            {
                try
                {
                    // The setting is passed to GoogleCredential.FromJson, so it must hold a
                    // credential JSON document rather than a bare key string.
                    var fcmServerKey = Db.Set<REFSetting>().GetSetting<string>(x => x.FcmServerKey);
                    // A new Guid in the app name keeps FirebaseApp.Create from failing on a
                    // duplicate name when the factory runs more than once in the process, whether
                    // for another service instance, a concurrent first call or a retry after an
                    // earlier failure.
                    var app = FirebaseApp.Create(new AppOptions
                    {
                        Credential = GoogleCredential.FromJson(fcmServerKey)
                    }, $"Attain7-{Guid.NewGuid():D}");
                    return FirebaseMessaging.GetMessaging(app);
                }
                catch (Exception e)
                {
                    // The failure is logged and then propagated into the calling send, where it is
                    // wrapped again. Because failures are not cached, every later send repeats the
                    // attempt and logs again until it succeeds.
                    Log.Error(e, "Error trying to instantiate Firebase App: " + e.Message); 
                    throw e;
                }
            }, LazyThreadSafetyMode.PublicationOnly);
        }
        
        /// <summary>
        /// Shared by all visible pushes: high priority and the default sound on Android. These
        /// static objects are reused by every message, so methods needing other settings assign a
        /// new config to the message instead of changing these.
        /// </summary>
        private static readonly AndroidConfig androidDefault = new AndroidConfig()
        {
            Priority = Priority.High,
            Notification = new AndroidNotification()
            {
                Sound = "default",
            }
        };

        /// <summary>
        /// Visible pushes on iOS also set content-available, so the Data payload can be handled
        /// alongside the alert.
        /// </summary>
        private static readonly ApnsConfig apnsDefault = new ApnsConfig()
        {
            Aps = new Aps()
            {
                ContentAvailable = true
            }
        };
        
        /// <summary>
        /// Used for silent pushes on Android: high priority with no notification block, so only the
        /// Data entries are delivered.
        /// </summary>
        private static readonly AndroidConfig androidSilent = new AndroidConfig()
        {
            Priority = Priority.High
        };

        /// <summary>
        /// The apns-priority header of 10 requests immediate delivery. Content-available is false
        /// here, and the iOS branches of the badge and data methods replace this config entirely.
        /// </summary>
        private static readonly ApnsConfig apnsSilent = new ApnsConfig()
        {
            Headers = new Dictionary<string, string>()
            {
                {"apns-priority", "10"}
            },
            Aps = new Aps()
            {
                ContentAvailable = false
            }
        };
        
        
        /// <summary>
        /// Visible notification without a badge count. The Date entry uses the invariant-culture
        /// form of the current UTC time, and Sync "0" matches the other visible overload.
        /// </summary>
        public async Task<string> Push(string to, INotification notification, Guid accountUniqueId)
        {
            try
            {
                var message = new Message()
                {
                    Token = to,
                    Notification = new Notification()
                    {
                        Title = notification.Title,
                        Body = notification.Body,
                    },
                    Data = new Dictionary<string, string>()
                    {
                        {"Date", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture) },
                        {"Sync", "0" },
                        {"RemoteAccountUID", accountUniqueId.ToString() },
                    },
                    Android = androidDefault,
                    Apns = apnsDefault
                };
                // Returns the message id string that SendAsync yields once Firebase accepts the
                // message.
                return await Messaging.SendAsync(message);
            }
            catch (Exception e)
            {
                // The Firebase exception stays available as InnerException, while the outer
                // message names the operation.
                throw new Exception("FCM Push error", e);
            }
        }

        /// <summary>
        /// Same as the other Push overload plus a Badge entry; for count 3 the Data carries Badge
        /// "3". The count travels only in Data, since apnsDefault sets no aps badge.
        /// </summary>
        public async Task<string> Push(string to, INotification notification, int count, Guid accountUniqueId)
        {
            try
            {
                var message = new Message()
                {
                    Token = to,
                    Notification = new Notification()
                    {
                        Title = notification.Title,
                        Body = notification.Body,
                    },
                    Data = new Dictionary<string, string>()
                    {
                        {"Badge", count.ToString() },
                        {"Date", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture) },
                        {"Sync", "0" },
                        {"RemoteAccountUID", accountUniqueId.ToString() },
                    },
                    Android = androidDefault,
                    Apns = apnsDefault
                };
                return await Messaging.SendAsync(message);
            }
            catch (Exception e)
            {
                throw new Exception("FCM Push error", e);
            }
        }

        /// <summary>
        /// Silent badge update: no Notification block, so only Data entries and platform config
        /// reach the device.
        /// </summary>
        public async Task<string> PushSilentBadge(string to, int count, Guid accountUniqueId, DeviceType deviceType)
        {
            try
            {
                var message = new Message()
                {
                    Token = to,
                    Data = new Dictionary<string, string>()
                    {
                        {"Badge", count.ToString() },
                        {"Date", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture) },
                        {"Sync", "0" },
                        {"RemoteAccountUID", accountUniqueId.ToString() },
                    },
                    Android = androidSilent,
                    Apns = apnsSilent
                };

                // For iOS, the silent config is swapped for one whose aps badge equals count, so
                // the icon badge is set by the system; for count 5, both Data["Badge"] and the aps
                // badge are 5. The replacement drops the apns-priority header carried by
                // apnsSilent. Other device types get the count only through Data["Badge"].
                if (deviceType == DeviceType.iOS)
                {
                    message.Apns = new ApnsConfig()
                    {
                        Aps = new Aps()
                        {
                            Badge = count,
                            ContentAvailable = true
                        }
                    };
                }

                return await Messaging.SendAsync(message);
            }
            catch (Exception e)
            {
                throw new Exception("FCM PushSilentBadge error", e);
            }
        }

        /// <summary>
        /// Silent data push carrying a title and message for the client, plus any caller-supplied
        /// entries.
        /// </summary>
        public async Task<string> PushSilentData(string to, string title, string content, int newsId, int count, Guid accountUniqueId, DeviceType deviceType, IDictionary<string ,string> data)
        {
            try
            {
                // ShouldDisplayNotification is "false" only when title is null or empty, so an
                // untitled push is marked as not for display. Date here is formatted with the
                // en-US culture rather than the invariant culture used by the Push overloads.
                var dict = new Dictionary<string, string>()
                {
                    {"Badge", count.ToString() },
                    {"Date", DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US")) },
                    {"RemoteAccountUID", accountUniqueId.ToString() },
                    {"Title", title },
                    {"Message", content},
                    {"ShouldDisplayNotification", string.IsNullOrEmpty(title) ? "false" : "true" },
                    {"NotificationId", newsId.ToString() },
                };

                // Dictionary.Add throws on a key already present, so caller data cannot override
                // built-in keys such as Badge or Title. Such a clash surfaces as "FCM
                // PushSilentData error".
                if(data != null)
                    foreach(var key in data) 
                        dict.Add(key.Key, key.Value); // add new items to the message data

                var message = new Message()
                {
                    Token = to,
                    Data = dict,
                    Android = androidSilent,
                    Apns = apnsSilent
                };

                // The same iOS badge swap as PushSilentBadge: aps badge set to count and
                // content-available true, replacing apnsSilent.
                if (deviceType == DeviceType.iOS)
                {
                    message.Apns = new ApnsConfig()
                    {
                        Aps = new Aps()
                        {
                            Badge = count,
                            ContentAvailable = true,
                        }
                    };
                }

                return await Messaging.SendAsync(message);
            }
            catch (Exception e)
            {
                throw new Exception("FCM PushSilentData error", e);
            }
        }
        
        /// <summary>
        /// Tells the client to refresh its notification list, optionally showing a notification
        /// shaped by the notification's concrete type.
        /// </summary>
        public async Task<string> PushRefreshNotifications(string to, Guid accountUniqueId, IDictionary<string ,string> data, INotification notification)
        {
            try
            {
                var dict = new Dictionary<string, string>()
                {
                    {"Date", DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US")) },
                    {"RemoteAccountUID", accountUniqueId.ToString() },
                    {"RefreshNotifications", "1"}
                };

                // Pairs are deconstructed and added with Add, so a caller key equal to Date,
                // RemoteAccountUID or RefreshNotifications throws and is wrapped below.
                if(data != null)
                    foreach(var (key, value) in data) 
                        dict.Add(key, value); // add new items to the message data

                // The visible default configs are used even when no notification is given.
                var message = new Message()
                {
                    Token = to,
                    Data = dict,
                    Android = androidDefault,
                    Apns = apnsDefault
                };
                
                
                // With a null notification the message stays data-only. Otherwise a generic title
                // and body are added, then refined below for two specific notification types.
                if (notification != null)
                {
                    message.Notification = new FirebaseAdmin.Messaging.Notification()
                    {
                        Title = notification.Title,
                        Body =  notification.Body,
                    };
                    // Web clients get a Webpush block with the click-through link, icon and tag;
                    // the Android config stays androidDefault.
                    if (notification is WebBrowserNotification)
                    {
                        message.Webpush = new WebpushConfig()
                        {
                            FcmOptions = new WebpushFcmOptions()
                            {
                                Link = ((WebBrowserNotification) notification).ClickAction
                            },
                            Notification = new WebpushNotification()
                            {
                                Body = ((WebBrowserNotification) notification).Body,
                                Title = ((WebBrowserNotification) notification).Title,
                                Icon=  ((WebBrowserNotification) notification).Icon,
                                Tag = ((WebBrowserNotification) notification).Tag,
                            }
                        };
                    }
                    else if (notification is FirebaseNet.Messaging.AndroidNotification)
                    {
                        // Replaces androidDefault for this message only with a config that keeps
                        // high priority and the default sound but adds title, body, tag and the
                        // fixed ic_default icon. Notification types other than these two get only
                        // the generic title and body.
                        message.Android = new AndroidConfig()
                        {
                            Priority = Priority.High,
                            Notification = new FirebaseAdmin.Messaging.AndroidNotification()
                            {
                                Sound = "default",
                                Body = ((FirebaseNet.Messaging.AndroidNotification) notification).Body,
                                Title = ((FirebaseNet.Messaging.AndroidNotification) notification).Title,
                                Icon = "ic_default",
                                Tag = ((FirebaseNet.Messaging.AndroidNotification) notification).Tag,
                            }
                        };
                    }
                }
                

                return await Messaging.SendAsync(message);
            }
            catch (Exception e)
            {
                throw new Exception("FCM PushRefreshNotifications error", e);
            }
        }
        
        /// <summary>
        /// Sync "1" marks this as a reference-data sync, unlike the Sync "0" sent by the visible
        /// and badge pushes.
        /// </summary>
        public async Task<string> PushSilentReferenceDataSync(string to, Guid accountUniqueId)
        {
            try
            {
                var message = new Message()
                {
                    Token = to,
                    Data = new Dictionary<string, string>()
                    {
                        {"Date", DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US")) },
                        {"RemoteAccountUID", accountUniqueId.ToString() },
                        {"Sync", "1"}
                    },
                    Android = androidSilent,
                    Apns = apnsSilent
                };

                return await Messaging.SendAsync(message);
            }
            catch (Exception e)
            {
                throw new Exception("FCM PushSilentReferenceDataSync error", e);
            }
        }
        
        /// <summary>
        /// SyncCustomerData "1" flags a customer-data sync; no other flag is sent.
        /// </summary>
        public async Task<string> PushSilentSync(string to, Guid accountUniqueId)
        {
            try
            {
                var message = new Message()
                {
                    Token = to,
                    Data = new Dictionary<string, string>()
                    {
                        {"Date", DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US")) },
                        {"RemoteAccountUID", accountUniqueId.ToString() },
                        {"SyncCustomerData", "1"}
                    },
                    Android = androidSilent,
                    Apns = apnsSilent
                };

                return await Messaging.SendAsync(message);
            }
            catch (Exception e)
            {
                throw new Exception("FCM PushSilentSync error", e);
            }
        }
        
        /// <summary>
        /// PurgeAccount is "1" only when withAccount is true, so by default only customer data is
        /// flagged for purge.
        /// </summary>
        public async Task<string> PushSilentPurge(string to, Guid accountUniqueId, bool withAccount = false)
        {
            try
            {
                var message = new Message()
                {
                    Token = to,
                    Data = new Dictionary<string, string>()
                    {
                        {"Date", DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US")) },
                        {"RemoteAccountUID", accountUniqueId.ToString() },
                        {"PurgeCustomerData", "1"},
                        {"PurgeAccount", withAccount ? "1" : "0"},
                    },
                    Android = androidSilent,
                    Apns = apnsSilent
                };


                return await Messaging.SendAsync(message);
            }
            catch (Exception e)
            {
                throw new Exception("FCM PushSilentPurge error", e);
            }
        }

        /// <summary>
        /// Both ids are sent as strings: chatId as given, and the achievement id in decimal form.
        /// </summary>
        public async Task<string> PushSilentRefreshChat(string to, string chatId, int achId, Guid accountUniqueId)
        {
            try
            {
                var message = new Message()
                {
                    Token = to,
                    Data = new Dictionary<string, string>()
                    {
                        {"ChatId", chatId},
                        {"AchievementId", achId.ToString()},
                        {"Date", DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US")) },
                        {"RemoteAccountUID", accountUniqueId.ToString() }
                    },
                    Android = androidSilent,
                    Apns = apnsSilent
                };

                return await Messaging.SendAsync(message);
            }
            catch (Exception e)
            {
                throw new Exception("FCM PushSilentRefreshChat error", e);
            }
        }

        /// <summary>
        /// AchievementIds is comma-joined, so [3, 7, 12] becomes "3,7,12" and an empty array
        /// becomes an empty string; RefreshAllDetail is "1" or "0".
        /// </summary>
        public async Task<string> PushSilentAchSync(string to, int[] achIds, bool allDetail, Guid accountUniqueId)
        {
            try
            {
                var message = new Message()
                {
                    Token = to,
                    Data = new Dictionary<string, string>()
                    {
                        {"Date", DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US")) },
                        {"RemoteAccountUID", accountUniqueId.ToString() },
                        {"RefreshAchCache", "1"},
                        {"AchievementIds", string.Join(",", achIds)},
                        {"RefreshAllDetail", allDetail ? "1": "0"}
                    },
                    Android = androidSilent,
                    Apns = apnsSilent
                };

                return await Messaging.SendAsync(message);
            }
            catch (Exception e)
            {
                throw new Exception("FCM PushSilentAchSync error", e);
            }
        }
    }
}
