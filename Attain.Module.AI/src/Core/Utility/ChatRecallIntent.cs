/*
 * Decides whether a chat message asks the assistant to recall an earlier conversation by testing
 * it against five case-insensitive phrase patterns and returning true on the first match. The only
 * state is the set of static regexes, built once and then only read, so Asks can be called in any
 * order.
 */
using System.Text.RegularExpressions;

namespace Attain.Module.AI.Core.Utility
{
    /// <summary>
    /// Phrase-level detector for the user asking about a previous conversation.
    /// It looks at intent, not single keywords: it fires on "what did we conclude", "what did I ask about
    /// authorized signers", "the chat where we discussed journal entries",
    /// "the chats that are shared", and a few other recall phrasings.
    /// </summary>
    public static class ChatRecallIntent
    {
        /// <summary>The name of the recall tool this gates.</summary>
        public const string ToolName = "search_my_chats";

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        /// <summary>
        /// This alternation is spliced into the interpolated patterns below. It matches "chat",
        /// "chats", "conversation", "conversations", "chat session" and "chat sessions".
        /// </summary>
        private const string Conversation = @"(chats?|conversations?|chat\s+sessions?)";

        private static readonly Regex WhatDidWe = new(
            @"\bwhat\s+did\s+(we|i|you)\s+(conclude|decide|agree|say|said|discuss|talk\s+about|find|figure\s+out|ask|recommend|suggest|come\s+up\s+with)\b",
            Options);

        private static readonly Regex WhenWe = new(
            @"\b(last\s+time|when|did)\s+(we|i)\s+(ever\s+)?(talked|spoke|discussed|chatted|asked|talk|discuss|chat|ask)\b",
            Options);

        private static readonly Regex EarlierChat = new(
            $@"\b(earlier|previous|past|prior|old|older|last|other|my)\s+{Conversation}\b|\bthe\s+{Conversation}\s+(where|in\s+which|when|about|with|that)\b",
            Options);

        /// <summary>
        /// The doubled braces escape the interpolated string to give {0,2}, which allows up to two
        /// words between the noun and "shared". For example, "chats that are shared" matches
        /// through "that " and "are ".
        /// </summary>
        private static readonly Regex SharedChat = new(
            $@"\bshared\s+{Conversation}\b|\b{Conversation}\s+(\w+\s+){{0,2}}shared\b",
            Options);

        private static readonly Regex Explicit = new(
            @"\bremind\s+me\s+what\s+(we|i|you)\b|\bsearch\s+(my|our)\s+(chats?|conversations?|chat\s+sessions?)\b",
            Options);

        /// <summary>True when <paramref name="message"/> looks like a recall question about an earlier conversation.</summary>
        public static bool Asks(string message)
        {
            // Null, empty or whitespace-only input never counts as a recall question.
            if (string.IsNullOrWhiteSpace(message))
            {
                return false;
            }

            // The checks short-circuit in this order, so once one pattern matches, the later ones
            // are skipped.
            return WhatDidWe.IsMatch(message)
                || WhenWe.IsMatch(message)
                || EarlierChat.IsMatch(message)
                || SharedChat.IsMatch(message)
                || Explicit.IsMatch(message);
        }
    }
}
