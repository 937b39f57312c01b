/*
 * Decides whether a chat message asks for the signed-in user's own notifications. It tries three
 * phrase patterns in turn and returns true on the first match. There is no exclusion step, so a
 * phrase that matches any one pattern is accepted whatever else the message says.
 */
using System.Text.RegularExpressions;

namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// Recognises a read request for the signed in user's own notifications.
/// </summary>
public static class NotificationsIntent
{
    /// <summary>The name of the tool that answers the request.</summary>
    public const string ToolName = "get_my_notifications";

    private const RegexOptions Options =
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

    /// <summary>True when the message asks about the signed in user's own notifications.</summary>
    public static bool Asks(string message)
    {
        // Null, empty or whitespace-only messages return false without running any pattern.
        if (string.IsNullOrWhiteSpace(message))
        {
            return false;
        }

        // For example, "check my unread notifications" matches the first pattern starting from
        // "my", with "unread" filling the optional middle word. A message about "notification
        // settings" is turned away by that pattern's lookahead.
        return MyNotifications.IsMatch(message) || Flagged.IsMatch(message) || Attention.IsMatch(message);
    }

    // "my notifications", "my new notifications", "check my unread notifications". The negative
    // lookahead keeps a request for notification settings from matching.
    private static readonly Regex MyNotifications = new(
        @"\b(my|unread|flagged|new|any|latest|recent|check|show|list|read)\s+(\w+\s+)?notifications?\b(?!\s+(settings?|preferences?|rules?))",
        Options);

    // "what did I flag", "what have I flagged", "my flagged items", "items I flagged".
    private static readonly Regex Flagged = new(
        @"\bwhat\s+(did|have)\s+i\s+flag(ged)?\b|\b(my|the)\s+flagged\s+(items?|notifications?|things)\b|\bitems?\s+i\s+flagged\b",
        Options);

    // "needs my attention", "anything new for me", "what's new for me".
    private static readonly Regex Attention = new(
        @"\bneeds?\s+my\s+attention\b|\banything\s+new\s+for\s+me\b|\bwhat(\s+is|'s|’s)\s+new\s+for\s+me\b|\bwhat\s+should\s+i\s+(look\s+at|check)\b|\bin\s+my\s+(bell|inbox)\b",
        Options);
}
