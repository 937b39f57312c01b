/*
 * Wraps an action type string and converts implicitly to and from string.
 */
namespace Attain.Contract.Models

{

    public class NotificationActionType
    {
        private readonly string _actionType;

        /// <summary>
        /// Builds a new instance holding "nav" on every access.
        /// </summary>
        public static NotificationActionType Navigation => new("nav");

        private NotificationActionType(string actionType) => _actionType = actionType;

        public override string ToString() => _actionType;

        public static implicit operator string(NotificationActionType actionType) => actionType._actionType;
        /// <summary>
        /// Any string converts, with no check against known action types.
        /// </summary>
        public static implicit operator NotificationActionType(string actionType) => new(actionType);
    }

}
