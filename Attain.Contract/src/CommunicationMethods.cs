/*
 * Key strings for communication methods; each value is a lower-case hyphenated word pair, and
 * every value is different, so comparing against these finds exactly one method.
 */
namespace Attain.Contract;

/// <summary>
/// Canonical communication method key strings.
/// Use these constants instead of inline literals when constructing
/// or comparing AimCommunicationAction.Method values.
/// </summary>
public static class CommunicationMethods
{
    public const string Email            = "send-email";
    public const string PushNotification = "push-notification";
    public const string BadgeAlert       = "generate-alert";
    public const string Banner           = "show-banner";
    public const string Popup            = "show-popup";
}
