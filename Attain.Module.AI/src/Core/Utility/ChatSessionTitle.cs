/*
 * Names a chat session after its first message. TryApply replaces only the placeholder title, so
 * once a session has a real title, later messages leave it unchanged.
 */
namespace Attain.Module.AI.Core.Utility
{
    /// <summary>
    /// Derives a session title from the first user message.
    /// A small trimming helper.
    /// </summary>
    public static class ChatSessionTitle
    {
        /// <summary>The placeholder title a session gets when it is created and nothing is derived yet.</summary>
        public const string Default = "New Chat";

        /// <summary>The maximum title length before it is truncated with an ellipsis.</summary>
        private const int MaxLength = 50;

        /// <summary>
        /// Sets the session's title from <paramref name="message"/> when the session still carries the
        /// <see cref="Default"/> title and the message is non-empty.  Trims the message, truncating to 50 characters
        /// and appending "...".  Returns <c>true</c> when the title was changed, so the caller knows whether to save.
        /// </summary>
        public static bool TryApply(Storage.GAIChatSession session, string message)
        {
            // The ordinal comparison with Default limits this to one application per session. A
            // null session or a blank message changes nothing.
            if (session is null || session.Title != Default || string.IsNullOrWhiteSpace(message))
            {
                return false;
            }

            var trimmed = message.Trim();
            // A 60-character trimmed message becomes its first 50 characters plus "...", 53
            // characters in all. A message of exactly 50 characters is kept whole.
            session.Title = trimmed.Length > MaxLength
                ? trimmed.Substring(0, MaxLength) + "..."
                : trimmed;
            return true;
        }
    }
}
