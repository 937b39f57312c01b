/*
 * Two assistant tools share one search service and the signed-in account: one finds messages in
 * past conversations, the other reads the messages around a found message. The search tool parses
 * and checks the JSON arguments, then calls SearchAsync once, which returns every hit. It pages
 * those hits in memory and joins each hit to its conversation's details. The excerpt tool clamps
 * its window sizes, fetches one conversation's messages through GetExcerptAsync and shortens long
 * message bodies. Both tools report bad input or a missing account as a JSON object with an error
 * field and a metadata.format field, so the assistant always receives JSON it can read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Attain.Core.Contract;
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Module.Sources.Contract;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Core.Chats;

namespace Attain.Module.AI.Core.Tools
{
    /// <summary>
    /// Searches the caller's own conversations with the assistant, and those
    /// shared with them, by what was asked, said or concluded.
    /// </summary>
    [Export(typeof(IChatTool), DependencyScope.Scoped)]
    public class ChatSearchTool : ChatToolBase
    {
        private const string Format = "ChatSearch";
        private const int DefaultLimit = 5;
        private const int MaxLimit = 10;

        /// <summary>
        /// The lookup ignores case, so "Own" and "SHARED" are accepted. The same keys also fill the
        /// schema's enum and the unknown-scope message, so adding an entry updates all three.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, ChatSearchScope> Scopes =
            new Dictionary<string, ChatSearchScope>(StringComparer.OrdinalIgnoreCase)
            {
                ["all"] = ChatSearchScope.All,
                ["own"] = ChatSearchScope.Own,
                ["shared"] = ChatSearchScope.Shared
            };

        private readonly IChatSearchService _search;

        private readonly IAccountContextService _accountContext;

        public ChatSearchTool(ILog log, IChatSearchService search, IAccountContextService accountContext)
            : base(log)
        {
            _search = search ?? throw new ArgumentNullException(nameof(search));
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
        }

        public override string Name => "search_my_chats";
        public override string Description => "Searches the user's earlier conversations with the assistant, and the conversations other people shared with them, for what was asked, said or concluded: 'what did we conclude about X', 'the chat where I asked about Y', 'what did Dana's shared chat say'. Pass the key words as 'query'; set 'from'/'to' for a time ('last month'). Each hit is a message with its conversation, owner and date; read the best hit with get_chat_excerpt before answering. Cite the conversation by its title and date. A past conversation records what was said then, not what is true now: for current state use the data tools. The conversation in progress is not searched. When nothing matches, say so and do not guess what was discussed. 'Remember'/'memorize' requests are for the memory tool, not this one.";

        public override object GetParametersSchema() => new
        {
            type = "object",
            properties = new
            {
                query = new { type = "string", description = "Key words of what to find. Required." },
                from = new { type = "string", description = "Earliest date of the messages, yyyy-MM-dd (inclusive)." },
                to = new { type = "string", description = "Latest date of the messages, yyyy-MM-dd (inclusive)." },
                scope = new { type = "string", @enum = Scopes.Keys.ToArray(), description = "'all' (default) - the user's own conversations and those shared with them. 'own' - only their own. 'shared' - only those shared with them." },
                includeHidden = new { type = "boolean", description = "Also search conversations the user hid from the history panel. Default false; set it only when the user asks." },
                limit = new { type = "integer", description = $"How many hits to return, 1 to {MaxLimit}. Default {DefaultLimit}." },
                skip = new { type = "integer", description = "Number of hits to skip for paging; use metadata.nextSkip from a truncated result. Default 0." }
            },
            required = new[] { "query" }
        };

        public override async Task<string> OnExecuteAsync(string arguments)
        {
            ChatSearchParameters parameters;
            try
            {
                // Null arguments are treated as an empty object. A JSON null literal deserializes
                // to null and falls back to empty parameters, and the query check below then
                // rejects it. Only JsonException is caught.
                parameters = JsonConvert.DeserializeObject<ChatSearchParameters>(arguments ?? "{}") ?? new ChatSearchParameters();
            }
            catch (JsonException ex)
            {
                return Error($"Invalid parameters: {ex.Message}");
            }

            if (string.IsNullOrWhiteSpace(parameters.Query))
                return Error("Pass 'query', the key words of what to find.");

            // A blank scope means "all". The input is trimmed before the lookup, but the error
            // message quotes what was actually passed.
            var scopeName = string.IsNullOrWhiteSpace(parameters.Scope) ? "all" : parameters.Scope.Trim();
            if (!Scopes.TryGetValue(scopeName, out var scope))
                return Error($"Unknown scope '{parameters.Scope}'. Pass one of: {string.Join(", ", Scopes.Keys)}.");

            // A blank date passes as null, meaning no bound. Only text that is not exactly
            // yyyy-MM-dd fails.
            if (!TryParseDate(parameters.From, out var from) || !TryParseDate(parameters.To, out var to))
                return Error("Dates must be yyyy-MM-dd, e.g. '2026-10-01'.");
            // Equal dates are allowed: from = to = 2026-10-01 searches that one day.
            if (from != null && to != null && from > to)
                return Error("'from' is after 'to'.");

            var account = _accountContext.Get();
            if (account is null)
                return Error("No signed-in user; conversations cannot be searched.");

            // 'to' is inclusive for the user but is passed as an exclusive end. to = 2026-10-31
            // becomes 2026-11-01 00:00 UTC, so messages sent late on the 31st still match. The
            // call cannot be cancelled from here.
            var result = await _search.SearchAsync(new ChatSearchRequest(
                account.Id, ChatSessionAccess.IndividualOf(account), SessionId,
                parameters.Query.Trim(), from, to?.AddDays(1), scope,
                parameters.IncludeHidden), CancellationToken.None);

            // A missing limit gives 5. Zero or a negative limit becomes 1, and 50 becomes 10. A
            // negative skip counts as 0. A skip past the last hit yields an empty page, while the
            // total still reflects every hit.
            var limit = Math.Clamp(parameters.Limit ?? DefaultLimit, 1, MaxLimit);
            var skip = Math.Max(0, parameters.Skip);
            var page = result.Hits.Skip(skip).Take(limit)
                .Select(h =>
                {
                    // Every hit's SessionId must be a key in result.Sessions; otherwise the
                    // dictionary indexer throws.
                    var info = result.Sessions[h.Candidate.SessionId];
                    // The hit's At value is labelled UTC without any conversion, so the stored
                    // time is taken to already be UTC.
                    return new
                    {
                        sessionId = info.Id,
                        title = info.Title,
                        owner = info.Owner,
                        myRole = info.MyRole,
                        hidden = info.Hidden,
                        messageId = h.Candidate.MessageId,
                        speaker = h.Candidate.Speaker,
                        at = DateTime.SpecifyKind(h.Candidate.At, DateTimeKind.Utc).ToString("o"),
                        snippet = h.Snippet,
                        matchedIn = h.Candidate.MatchedIn,
                        fileName = h.Candidate.FileName,
                        score = h.Score
                    };
                })
                .ToList<object>();

            // The total passed here is the count of all hits, not of this page. The no-match note
            // is built only when there are no hits at all, not when a skip runs past the end.
            var json = SerializeEnvelope(page, Format, result.Hits.Count, skip,
                result.Hits.Count == 0
                    ? $"No conversation matches '{parameters.Query.Trim()}'. Say so; do not guess what was discussed."
                    : null);
            // The base envelope is parsed again so the search size can be added. If it has no
            // metadata object, the searched counts are left out without an error.
            var envelope = JObject.Parse(json);
            if (envelope["metadata"] is JObject metadata)
            {
                metadata["searched"] = JObject.FromObject(new { conversations = result.Sessions.Count, messages = result.SearchedMessages });
            }
            return envelope.ToString(Formatting.Indented);
        }

        /// <summary>
        /// A blank input returns true with a null date, so only malformed text fails. "2026-10-01"
        /// becomes midnight with Kind Utc, and AssumeUniversal with AdjustToUniversal keeps it from
        /// shifting by the server's time zone. "2026-10-1" fails the exact format.
        /// </summary>
        internal static bool TryParseDate(string text, out DateTime? date)
        {
            date = null;
            if (string.IsNullOrWhiteSpace(text))
                return true;
            if (DateTime.TryParseExact(text.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var day))
            {
                date = DateTime.SpecifyKind(day.Date, DateTimeKind.Utc);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The error object carries the same format tag as a successful result, so every reply
        /// names its tool format.
        /// </summary>
        private static string Error(string message) => JsonConvert.SerializeObject(new { error = message, metadata = new { format = Format } });

    }

    /// <summary>
    /// Fields missing from the arguments keep their defaults: Skip is 0 and IncludeHidden is false.
    /// Limit is nullable so that "not given" (default 5) differs from 0, which clamps to 1.
    /// </summary>
    public class ChatSearchParameters
    {
        [JsonProperty("query")] public string Query { get; set; }
        [JsonProperty("from")] public string From { get; set; }
        [JsonProperty("to")] public string To { get; set; }
        [JsonProperty("scope")] public string Scope { get; set; }
        [JsonProperty("includeHidden")] public bool IncludeHidden { get; set; }
        [JsonProperty("limit")] public int? Limit { get; set; }
        [JsonProperty("skip")] public int Skip { get; set; }
    }

    /// <summary>
    /// Reads the conversation around a search hit, or its start.
    /// </summary>
    [Export(typeof(IChatTool), DependencyScope.Scoped)]
    public class ChatExcerptTool : ChatToolBase
    {
        /// <summary>
        /// One message's body at most; a longer message is cut and flagged
        /// as truncated.
        /// </summary>
        public const int MessageCap = 3000;
        /// <summary>
        /// This format name tags both successful excerpts and errors.
        /// </summary>
        private const string Format = "ChatExcerpt";
        /// <summary>
        /// The default window shows 2 messages before the center and 4 after. With no center
        /// message, the window comes from the conversation's start.
        /// </summary>
        private const int DefaultBefore = 2;
        private const int DefaultAfter = 4;
        private const int MaxAround = 10;

        private readonly IChatSearchService _search;

        private readonly IAccountContextService _accountContext;

        public ChatExcerptTool(ILog log, IChatSearchService search, IAccountContextService accountContext)
            : base(log)
        {
            _search = search ?? throw new ArgumentNullException(nameof(search));
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
        }

        public override string Name => "get_chat_excerpt";
        public override string Description => "Reads messages from one of the user's earlier conversations, or one shared with them: the messages around 'messageId' from a search_my_chats hit, or the start of the conversation without it. Answer from these messages, naming the conversation by its title and the date. Assistant messages list the tools they used, never their results. For more of the conversation pass previousMessageId or nextMessageId as 'messageId'. A conversation the user cannot open is not found.";

        public override object GetParametersSchema() => new
        {
            type = "object",
            properties = new
            {
                sessionId = new { type = "integer", description = "The conversation's sessionId from a search_my_chats hit. Required." },
                messageId = new { type = "integer", description = "The message to center on; without it, the start of the conversation." },
                before = new { type = "integer", description = $"Messages before the center, 0 to {MaxAround}. Default {DefaultBefore}." },
                after = new { type = "integer", description = $"Messages after the center, 0 to {MaxAround}. Default {DefaultAfter}." }
            },
            required = new[] { "sessionId" }
        };

        public override async Task<string> OnExecuteAsync(string arguments)
        {
            ChatExcerptParameters parameters;
            try
            {
                // Null arguments and a JSON null literal both fall back to empty parameters. A
                // missing sessionId is then caught by the check below.
                parameters = JsonConvert.DeserializeObject<ChatExcerptParameters>(arguments ?? "{}") ?? new ChatExcerptParameters();
            }
            catch (JsonException ex)
            {
                return Error($"Invalid parameters: {ex.Message}");
            }

            // SessionId is a non-nullable int, so an absent sessionId arrives as 0 and is rejected
            // here along with negative values.
            if (parameters.SessionId <= 0)
                return Error("Pass 'sessionId' from a search_my_chats hit.");

            var account = _accountContext.Get();
            if (account is null)
                return Error("No signed-in user; conversations cannot be read.");

            // A null value takes the default, 0 shows no messages on that side, and 25 is cut to
            // 10.
            var before = Math.Clamp(parameters.Before ?? DefaultBefore, 0, MaxAround);
            var after = Math.Clamp(parameters.After ?? DefaultAfter, 0, MaxAround);

            // The service receives both the account id and the account's access, and it decides
            // what is returned. A null result is reported below as an unknown conversation.
            var excerpt = await _search.GetExcerptAsync(account.Id, ChatSessionAccess.IndividualOf(account),
                parameters.SessionId, parameters.MessageId, before, after, CancellationToken.None);
            // A null excerpt means no conversation was returned for this id.
            if (excerpt is null)
                return Error($"No conversation {parameters.SessionId}.");
            // A conversation that exists but has no message window is reported as not holding the
            // requested message.
            if (excerpt.Window is null)
                return Error($"Message {parameters.MessageId} is not in conversation {parameters.SessionId}.");

            var session = excerpt.Session;
            // current is true when the excerpt is from the conversation the tool is running in. A
            // 4500-character message is cut to its first 3000 characters and marked truncated =
            // true.
            var envelope = new
            {
                sessionId = session.Id,
                title = session.Title,
                owner = session.Owner,
                myRole = session.MyRole,
                hidden = session.Hidden,
                groundingScope = session.GroundingScope,
                current = SessionId == session.Id,
                startedAt = Utc(excerpt.StartedAt),
                lastMessageAt = Utc(excerpt.LastMessageAt),
                messages = excerpt.Window.Messages.Select(m => new
                {
                    messageId = m.MessageId,
                    speaker = m.Speaker,
                    at = Utc(m.At),
                    content = m.Content.Length > MessageCap ? m.Content.Substring(0, MessageCap) : m.Content,
                    truncated = m.Content.Length > MessageCap,
                    // The tools the message used; their results are not in the transcript.
                    tools = m.Tools.Count == 0 ? null : m.Tools
                }).ToList(),
                previousMessageId = excerpt.Window.PreviousMessageId,
                nextMessageId = excerpt.Window.NextMessageId,
                note = "This conversation records what was said on these dates; check current state with the data tools.",
                metadata = new { format = Format, generatedAt = DateTime.UtcNow.ToString("o") }
            };

            // Ignoring nulls drops a tools field that was set to null for an empty tool list, and
            // it drops a missing title, timestamp or neighbouring message id. The assistant
            // therefore sees no nextMessageId at the end of a conversation.
            return JsonConvert.SerializeObject(envelope, Formatting.Indented, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        /// <summary>
        /// A missing timestamp becomes null, which the serializer then leaves out. A present value
        /// is labelled UTC without conversion and written in round-trip "o" format.
        /// </summary>
        private static string Utc(DateTime? value) =>
            value is { } d ? DateTime.SpecifyKind(d, DateTimeKind.Utc).ToString("o") : null;

        private static string Error(string message) => JsonConvert.SerializeObject(new { error = message, metadata = new { format = Format } });
    }

    /// <summary>
    /// Missing optional fields stay null, so the tool's defaults apply. A missing SessionId becomes
    /// 0 and is rejected.
    /// </summary>
    public class ChatExcerptParameters
    {
        [JsonProperty("sessionId")] public int SessionId { get; set; }
        [JsonProperty("messageId")] public int? MessageId { get; set; }
        [JsonProperty("before")] public int? Before { get; set; }
        [JsonProperty("after")] public int? After { get; set; }
    }
}
