using System.Threading;
using System.Threading.Tasks;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Chats
{
    /// <summary>
    /// Read-only search and detail access over the chats the specific caller may read — the shared
    /// implementation behind the Chats and Realtime endpoint surfaces and the in-call chat tools.
    /// Every query is composed over the caller-scoped <c>IQueryable</c> from
    /// <c>IGaiChatDataSource.GetChatsQuery(accountId, individualId)</c>, so Attain data security
    /// (own + shared ∪ administered) is layer 1; the optional <c>createdByAccountId</c> filter narrows
    /// within it and never widens it.
    /// Callers: <c>GAIChatEndpoint</c>, <c>GaiRealtimeEndpoint</c>, <c>FetchTranscriptTool</c>.
    /// </summary>
    public interface IChatSearchService
    {
        /// <summary>
        /// Searches content-bearing chats the caller may read, most recently active first, optionally
        /// scoped by ownership and filtered by per-session message count, updated window, or speaker.
        /// </summary>
        Task<ChatSearchResult> SearchAsync(ChatSearchRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Reads a window of turns around an optional focal message. Message addressing is
        /// session-relative: a non-null <paramref name="messageId"/> is the zero-based index of the
        /// focal message within <c>MessagesJson</c>, matching the caller's computed <c>totalCount</c>.
        /// Enforces the caller's read scope over the session before any window math.
        /// </summary>
        Task<ChatExcerpt> GetExcerptAsync(int accountId, int individualId, int sessionId, int? messageId, int before, int after, CancellationToken cancellationToken = default);
    }
}
