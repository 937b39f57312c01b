/*
 * Finds chat conversations the caller may read that match a text query, and returns a slice of one
 * conversation's transcript. SearchAsync first loads the accessible sessions and builds one
 * filtered message query from them. From that query it gathers three kinds of candidates: messages
 * whose content matches, attachments whose name or summary matches, and sessions whose title
 * matches. It passes all of them together to ChatSearch.Rank. GetExcerptAsync reuses
 * LoadSessionsAsync for a single session, so both paths apply the same access check and the same
 * owner and role labels. Each call opens its own context from the factory and disposes it before
 * returning.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Core.Search;
using Attain.Module.AI.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Chats
{
	/// <summary>
	/// SQL matching plus ranking/windowing for chat search. Message content and attachments are
	/// searched with a relational LIKE per token; candidates come from bounded SQL queries and are
	/// ranked locally.
	/// </summary>
	[Export(typeof(IChatSearchService), DependencyScope.Shell)]
	public sealed class ChatSearchService : IChatSearchService
	{
		/// <summary>
		/// Caps attachment hits separately from the 2000-row cap on message-content hits, so one
		/// source cannot crowd out the other.
		/// </summary>
		private const int MaxAttachmentCandidates = 200;

		private readonly IDbContextFactory<AiAttainDbContext> _dbContextFactory;

		/// <summary>Creates the search service over account-owned chat data.</summary>
		public ChatSearchService(IDbContextFactory<AiAttainDbContext> dbContextFactory)
		{
			_dbContextFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
		}

		/// <inheritdoc />
		public async Task<ChatSearchResult> SearchAsync(ChatSearchRequest request, CancellationToken cancellationToken = default)
		{
			ArgumentNullException.ThrowIfNull(request);

			await using AiAttainDbContext db = await _dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

			Dictionary<int, ChatSessionInfo> sessions = await LoadSessionsAsync(
				db,
				db.Set<GAIChatSession>()
					.AsNoTracking()
					.Where(ChatSessionAccess.AccessibleTo(request.AccountId, request.IndividualId))
					.Where(ChatSearch.ScopeFilter(request)),
				request.AccountId,
				request.IndividualId,
				cancellationToken).ConfigureAwait(false);
			// The ids are copied into a list so that the Contains calls below can run as SQL
			// filters on session id.
			List<int> ids = [.. sessions.Keys];

			IReadOnlyList<string> tokens = TextRanking.LikeFragments(request.Query);
			// When nothing is accessible or the query yields no tokens, the result still carries
			// the loaded sessions, but its candidate count is 0.
			if (ids.Count == 0 || tokens.Count == 0)
				return new ChatSearchResult(Array.Empty<ChatSearchHit>(), sessions, 0);

			IQueryable<GAIChatMessage> matching = db.Set<GAIChatMessage>()
				.AsNoTracking()
				.Where(m => ids.Contains(m.SessionId))
				.Where(m => ChatSearch.SearchableRoles.Contains(m.Role));

			// The date bounds form a half-open range: From is included and ToExclusive is not.
			if (request.From is { } from)
				matching = matching.Where(m => m.Timestamp >= from);
			if (request.ToExclusive is { } to)
				matching = matching.Where(m => m.Timestamp < to);

			// This counts every message in scope, role and date range before any token filter, so
			// it is the size of the searched pool, not the number of matches.
			int totalCandidates = await matching.CountAsync(cancellationToken).ConfigureAwait(false);
			// Keeps at most the 2000 newest messages whose content contains any token.
			IQueryable<GAIChatMessage> bounded = matching
				.Where(ChatSearch.ContainsAny<GAIChatMessage>(m => m.Content, tokens))
				.OrderByDescending(m => m.Timestamp)
				.Take(2000);

			var rows = await bounded
				.Select(m => new
				{
					m.Id, m.SessionId, m.Role, m.Content, m.Timestamp
				})
				.ToListAsync(cancellationToken)
				.ConfigureAwait(false);
			List<ChatCandidate> candidates = rows
				.Select(m => new ChatCandidate(m.SessionId, m.Id, m.Role, m.Content, m.Timestamp, "message", null))
				.ToList();

			// Starts from matching rather than bounded, so attachment hits do not depend on the
			// message text matching and are not limited by the 2000 cap. Text joins the file name
			// and summary with a space, so if both are null it becomes " ", and the Trim below
			// turns that into an empty string.
			List<AttachmentRow> attachmentRows = await matching
				.SelectMany(m => m.Attachments, (m, a) => new AttachmentRow
				{
						MessageId = m.Id,
						SessionId = m.SessionId,
						Role = m.Role,
						Timestamp = m.Timestamp,
						FileName = a.FileName,
						Text = (a.FileName ?? string.Empty) + " " + (a.ContentSummary ?? string.Empty)
				})
				.Where(ChatSearch.ContainsAny((AttachmentRow a) => a.Text, tokens))
				.OrderByDescending(a => a.Timestamp)
				.Take(MaxAttachmentCandidates)
				.ToListAsync(cancellationToken)
				.ConfigureAwait(false);

			candidates.AddRange(attachmentRows
				.Select(a => new ChatCandidate(a.SessionId, a.MessageId, a.Role, a.Text.Trim(), a.Timestamp, "attachment", a.FileName)));

			// Titles are compared in memory by shared terms from TextRanking.Terms, not by the
			// LIKE fragments used in the queries above.
			List<int> titleMatches = sessions.Values
				.Where(s => TextRanking.Terms(s.Title).Intersect(TextRanking.Terms(request.Query)).Any())
				.Select(s => s.Id)
				.ToList();
			if (titleMatches.Count > 0)
			{
				// For each session whose title matched, this takes the smallest message id and the
				// latest timestamp within the date and role filters. A title-matched session with
				// no message in that range produces no title candidate.
				var firsts = await matching
					.Where(m => titleMatches.Contains(m.SessionId))
					.GroupBy(m => m.SessionId)
					.Select(g => new
					{
						SessionId = g.Key,
						FirstId = g.Min(m => m.Id),
						LastAt = g.Max(m => m.Timestamp)
					})
					.ToListAsync(cancellationToken)
					.ConfigureAwait(false);
				// Title candidates always carry the role "user" and use the session title as their
				// text.
				candidates.AddRange(firsts.Select(f => new ChatCandidate(
						f.SessionId,
						f.FirstId,
						"user",
						sessions[f.SessionId].Title,
						f.LastAt,
						"title",
						null)));
			}

			Dictionary<int, string> titles = sessions.ToDictionary(s => s.Key, s => s.Value.Title);
			// One message can reach Rank more than once, for example as a content hit and again as
			// an attachment hit.
			IReadOnlyList<ChatSearchHit> ranked = ChatSearch.Rank(candidates, titles, request.Query, DateTime.UtcNow);
			return new ChatSearchResult(ranked, sessions, totalCandidates);
		}

		/// <summary>
		/// This is a named type rather than an anonymous one so that ContainsAny can take a typed
		/// selector over Text.
		/// </summary>
		private sealed class AttachmentRow
		{
			public int MessageId { get; init; }
			public int SessionId { get; init; }
			public string Role { get; init; } = string.Empty;
			public string Text { get; init; } = string.Empty;
			public DateTime Timestamp { get; init; }
			public string? FileName { get; init; }
		}

		/// <inheritdoc />
		public async Task<ChatExcerpt?> GetExcerptAsync(
			int accountId,
			int individualId,
			int sessionId,
			int? messageId,
			int before,
			int after,
			CancellationToken cancellationToken = default)
		{
			await using AiAttainDbContext db =
				await _dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

			Dictionary<int, ChatSessionInfo> sessions = await LoadSessionsAsync(
				db,
				db.Set<GAIChatSession>()
					.AsNoTracking()
					.Where(ChatSessionAccess.AccessibleTo(accountId, individualId))
					.Where(s => s.Id == sessionId),
				accountId,
				individualId,
				cancellationToken).ConfigureAwait(false);

			// A session that does not exist and one the caller may not access both return null.
			if (!sessions.TryGetValue(sessionId, out ChatSessionInfo? info))
				return null;

			// Loads the whole transcript, ordered by timestamp and then by id so that equal
			// timestamps keep a stable order. The window is cut in memory. Blank tool names are
			// dropped and repeated ones are listed once.
			List<ChatExcerptMessage> transcript = (await db.Set<GAIChatMessage>()
				.AsNoTracking()
				.Where(m => m.SessionId == sessionId)
				.Where(m => ChatSearch.SearchableRoles.Contains(m.Role))
				.OrderBy(m => m.Timestamp)
				.ThenBy(m => m.Id)
					.Select(m => new
				{
						m.Id,
						m.Role,
						m.Content,
						m.Timestamp,
						Tools = m.ToolCalls.Select(t => t.FunctionName).ToList()
				})
				.ToListAsync(cancellationToken).ConfigureAwait(false))
					.Select(r => new ChatExcerptMessage(r.Id, r.Role, r.Content, r.Timestamp, r.Tools.Where(t => !string.IsNullOrWhiteSpace(t)).Distinct().ToList()))
					.ToList();
			// The first and last times come from the full transcript, not from the window. Both
			// are null when the session has no searchable messages.
			return new ChatExcerpt(info, transcript.FirstOrDefault()?.At, transcript.LastOrDefault()?.At,
				ChatSearch.Window(transcript, messageId, before, after));
		}

		/// <summary>
		/// Builds the shared chat list projection: each chat is labelled with its owning account
		/// ("you" for the caller) and the caller's role on it.
		/// </summary>
		private static async Task<Dictionary<int, ChatSessionInfo>> LoadSessionsAsync(
			AiAttainDbContext db,
			IQueryable<GAIChatSession> query,
			int accountId,
			int individualId,
			CancellationToken cancellationToken)
		{
			var raw = await query
				.Select(s => new
				{
					s.Id,
					s.Title,
					s.ParticipantId,
					s.Hidden,
					s.Options
				})
				.ToListAsync(cancellationToken).ConfigureAwait(false);

			// Chats owned by the caller are labelled "you", so their owners are never looked up.
			List<int> ownerIds = raw.Where(r => r.ParticipantId != accountId).Select(r => r.ParticipantId).Distinct().ToList();
			// The display name falls back in order: preferred name, then trimmed first and last
			// name, then login, then "account {id}". For example, PreferredName "" with FirstName
			// "Ana" and LastName null gives "Ana " + null, which trims to "Ana".
			Dictionary<int, string> owners = ownerIds.Count == 0
				? []
				: (await db.Set<CORAccount>()
					.AsNoTracking()
					.Where(a => ownerIds.Contains(a.Id))
					.Select(a => new
					{
						a.Id,
						a.Login,
						PreferredName = a.Ind!.PreferredName,
						a.Ind.FirstName,
						a.Ind.LastName
					})
					.ToListAsync(cancellationToken).ConfigureAwait(false))
					.ToDictionary(
						a => a.Id,
						a => string.IsNullOrWhiteSpace(a.PreferredName)
							? string.IsNullOrWhiteSpace((a.FirstName + " " + a.LastName).Trim()) ? a.Login ?? $"account {a.Id}" : (a.FirstName + " " + a.LastName).Trim()
							: a.PreferredName!);

			List<int> sharedIds = raw.Where(r => r.ParticipantId != accountId).Select(r => r.Id).ToList();
			// The role lookup is skipped when individualId is 0 or less. If one individual has
			// several links to the same chat, the first row returned is used.
			Dictionary<int, Role> roles = sharedIds.Count == 0 || individualId <= 0
				? []
				: (await db.Set<GAIChatToInd>()
						.AsNoTracking()
						.Where(l => sharedIds.Contains(l.ChatId) && l.IndId == individualId)
						.Select(l => new { l.ChatId, l.Role.Mask })
						.ToListAsync(cancellationToken)
						.ConfigureAwait(false))
					.GroupBy(l => l.ChatId)
					.ToDictionary(g => g.Key, g => g.First().Mask);

			// A shared chat with no role link defaults to Collaborator. An owner missing from the
			// account lookup is shown as "account {id}".
			return raw.ToDictionary(
				r => r.Id,
				r => new ChatSessionInfo(
					r.Id,
					string.IsNullOrWhiteSpace(r.Title) ? "Untitled conversation" : r.Title,
					r.ParticipantId == accountId ? "you" : owners.GetValueOrDefault(r.ParticipantId) ?? $"account {r.ParticipantId}",
					r.ParticipantId == accountId ? "owner" : ChatSearch.RoleName(roles.GetValueOrDefault(r.Id, Role.Collaborator)),
					r.Hidden,
						GroundingScopeOf(r.Options)));
		}

		/// <summary>
		/// Reads the top-level "Scope" value from the session's options JSON. An empty value, a
		/// missing key or text that fails to parse all give null instead of throwing.
		/// </summary>
		private static string? GroundingScopeOf(string? options)
		{
			if (string.IsNullOrWhiteSpace(options))
				return null;

			try
			{
				string? scope = Newtonsoft.Json.Linq.JObject.Parse(options)["Scope"]?.ToString();
				return string.IsNullOrEmpty(scope) ? null : scope;
			}
			catch (Newtonsoft.Json.JsonException)
			{
				return null;
			}
		}
	}
}
