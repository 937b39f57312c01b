/*
 * Defines a web push notification payload and its action buttons for FirebaseNet messaging. Each
 * property maps to a fixed JSON field name through a Newtonsoft attribute, so renaming a C#
 * property leaves the payload unchanged.
 */
using System;
using FirebaseNet.Messaging;
using Newtonsoft.Json;

namespace Attain.Core.Configuration
{
    /// <summary>
    /// Implements FirebaseNet's INotification, so an instance can go wherever the library expects a
    /// notification body.
    /// </summary>
    public class WebBrowserNotification : INotification
    {
        /// <summary>
        /// The notification title.
        /// </summary>
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        /// <summary>
        /// The notification body.
        /// </summary>
        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; }

        /// <summary>
        /// The icon (image) to be shown in the notification.
        /// </summary>
        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }

        /// <summary>
        /// An icon to use in devices that do not have enough space to display the notification's icon.
        /// </summary>
        [JsonProperty(PropertyName = "badge")]
        public string Badge { get; set; }

        /// <summary>
        /// An image URL for the large image that will appear in rich notifications. Currently, only Chrome for desktop (Chrome 58 and above) and Chrome for Android 56 display these notifications.
        /// </summary>
        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }

        /// <summary>
        /// The language of the notification.
        /// </summary>
        [JsonProperty(PropertyName = "lang")]
        public string Language { get; set; }

        /// <summary>
        ///  Identifying tag on the notification. FCM replaces notifications with the same tag.
        /// </summary>
        [JsonProperty(PropertyName = "tag")]
        public string Tag { get; set; }

        /// <summary>
        ///  Whether the user will be notified when a notification replaces an existing one. Defaults to false - optional.
        /// </summary>
        [JsonProperty(PropertyName = "renotify")]
        public bool Renotify { get; set; }

        /// <summary>
        ///  Actions users can take on the notification.
        /// </summary>
        [JsonProperty(PropertyName = "actions")]
        public WebBrowserNotificationAction[] Actions { get; set; }

        /// <summary>
        /// Serialized as sound, the sound to play when the notification arrives.
        /// </summary>
        [JsonProperty(PropertyName = "sound")]
        public string Sound { get; set; }

        /// <summary>
        /// Serialized as click_action, the action taken when the user clicks the notification
        /// itself rather than one of its Actions.
        /// </summary>
        [JsonProperty(PropertyName = "click_action")]
        public string ClickAction { get; set; }

        /// <summary>
        /// Localization key for the body text, paired with BodyLocArgs below; both are single
        /// strings, so any argument list has to be encoded into one string by the caller.
        /// </summary>
        [JsonProperty(PropertyName = "body_loc_key")]
        public string BodyLocKey { get; set; }

        [JsonProperty(PropertyName = "body_loc_args")]
        public string BodyLocArgs { get; set; }

        /// <summary>
        /// The title's localization key and arguments, serialized as title_loc_key and
        /// title_loc_args.
        /// </summary>
        [JsonProperty(PropertyName = "title_loc_key")]
        public string TitleLocKey { get; set; }

        [JsonProperty(PropertyName = "title_loc_args")]
        public string TitleLocArgs { get; set; }
    }

    /// <summary>
    /// One action button; a notification's Actions array holds these, and each serializes as an
    /// object with title and action fields.
    /// </summary>
    public class WebBrowserNotificationAction
    {
        /// <summary>
        /// The text displayed for the action.
        /// </summary>
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        /// <summary>
        /// A string identifying a user action to be displayed on the notification.
        /// </summary>
        [JsonProperty(PropertyName = "action")]
        public string Action { get; set; }
    }
}
