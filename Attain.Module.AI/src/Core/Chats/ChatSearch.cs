using System.Linq.Expressions;
using System.Reflection;
using Attain.Contract.Enums;
using Attain.Module.AI.Core.Search;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Core.Chats;

/// <summary>
/// Pure matching and ranking for chat search.
///
/// Scoping is an expression (composed onto the query), so it runs in the database and never loads
/// other people's chats into the process. Ranking is kept pure and storage-free so relevance can be
/// tested without EF.
/// </summary>
public static class ChatSearch
{
    /// <summary>
    /// Only messages from people who actually take part in a conversation.
    ///
    /// Tool calls/results and the hidden diagnostics block live in rows too, and treating them as
    /// searchable content buries the signal in tool names and boilerplate.
    /// </summary>
    public static readonly IReadOnlyList<string> SearchableRoles = ["user", "assistant"];

    /// <summary>How many messages are considered at most before ranking, so one request cannot pull an
    /// entire tenant's history into memory.</summary>
    public const int MaxCandidates = 2000;

    /// <summary>Hits returned per session, so a single very chatty conversation cannot fill the list.</summary>
    public const int MaxHitsPerSession = 2;

    /// <summary>How much more a term in the session title counts than one in the message body.</summary>
    public const double TitleWeight = 2d;

    /// <summary>The largest relative lift a very recent message gets over an old one.</summary>
    public const double RecencyBoost = 0.15;

    private static readonly MethodInfo StringContains = typeof(string).GetMethod(nameof(string.Contains), [typeof(string)])!;

    /// <summary>
    /// The candidate predicate: accessible to <paramref name="request"/>'s account and in scope.
    ///
    /// Every session surfaced through search must pass this, so access control lives in one place
    /// rather than being re-derived in each caller.
    /// </summary>
    public static Expression<Func<GAIChatSession, bool>> ScopeFilter(ChatSearchRequest request)
    {
        var accountId = request.AccountId;
        var current = request.CurrentSessionId ?? -1;
        var includeHidden = request.IncludeHidden;
        var own = request.Scope == ChatSearchScope.Own;
        var shared = request.Scope == ChatSearchScope.Shared;

        return session =>
            session.Id != current &&
            (includeHidden || !session.Hidden) &&
            (!own || session.ParticipantId == accountId) &&
            (!shared || session.ParticipantId != accountId);
    }

    /// <summary>
    /// A predicate that keeps the rows containing any of <paramref name="fragments"/>.
    ///
    /// Built from <see cref="Expression"/> so the alternatives are combined into one condition the
    /// database can evaluate.
    /// </summary>
    public static Expression<Func<T, bool>> ContainsAny<T>(Expression<Func<T, string?>> text, IReadOnlyList<string> fragments)
    {
        ArgumentNullException.ThrowIfNull(text);

        var parameter = text.Parameters[0];
        Expression? any = null;

        foreach (var fragment in fragments)
        {
            var present = Expression.AndAlso(
                Expression.NotEqual(text.Body, Expression.Constant(null, typeof(string))),
                Expression.Call(text.Body, StringContains, Expression.Constant(fragment)));

            any = any is null ? present : Expression.OrElse(any, present);
        }

        return Expression.Lambda<Func<T, bool>>(any ?? Expression.Constant(false), parameter);
    }

    /// <summary>
    /// Ranks <paramref name="candidates"/> against <paramref name="query"/>.
    ///
    /// <paramref name="titles"/> needs an entry for every candidate's session, so a session is described
    /// once however many of its messages match.
    /// </summary>
    public static IReadOnlyList<ChatSearchHit> Rank(IReadOnlyList<ChatCandidate> candidates, IReadOnlyDictionary<int, string?> titles, string query, DateTime now)
    {
        var terms = TextRanking.Terms(query).Distinct().ToList();
        if (terms.Count == 0 || candidates.Count == 0)
        {
            return [];
        }

        var documents = candidates.Select(c =>
        {
            var counts = new Dictionary<string, double>(StringComparer.Ordinal);
            var body = TextRanking.Terms(c.MatchedIn == "title" ? null : c.Text).ToList();
            var heading = TextRanking.Terms(titles.GetValueOrDefault(c.SessionId)).ToList();

            foreach (var term in body)
            {
                counts[term] = counts.GetValueOrDefault(term) + 1;
            }

            foreach (var term in heading)
            {
                counts[term] = counts.GetValueOrDefault(term) + TitleWeight;
            }

            return (Candidate: c, Counts: counts, Length: (double)(body.Count + heading.Count));
        }).ToList();

        // Document frequencies are computed over these candidates only: IDF is a relative measure.
        var documentFrequency = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var doc in documents)
        {
            foreach (var term in doc.Counts.Keys)
            {
                documentFrequency[term] = documentFrequency.GetValueOrDefault(term) + 1;
            }
        }

        var averageLength = documents.Average(d => d.Length);

        return documents
            .Select(d =>
            {
                var bm25 = TextRanking.Bm25(
                    d.Counts,
                    d.Length,
                    terms,
                    term => documentFrequency.GetValueOrDefault(term),
                    documents.Count,
                    averageLength);

                var ageDays = Math.Max(0, (now - d.Candidate.At).TotalDays);
                var score = bm25 * (1 + RecencyBoost * Math.Exp(-ageDays / 90d));

                return (Candidate: d.Candidate, Score: score);
            })
            .Where(s => s.Score > 0)
            .OrderByDescending(s => s.Score)
            .ThenByDescending(s => s.Candidate.At)
            .GroupBy(s => s.Candidate.SessionId)
            .SelectMany(g => g.Take(MaxHitsPerSession))
            .OrderByDescending(s => s.Score)
            .ThenByDescending(s => s.Candidate.At)
            .Select(s => new ChatSearchHit(s.Candidate, Math.Round(s.Score, 2), TextRanking.Snippet(s.Candidate.Text, terms)))
            .ToList();
    }

    /// <summary>
    /// The messages around a hit, in order.
    ///
    /// Returned as a slice of the full history plus the identifiers to page either way.
    /// </summary>
    public static ChatExcerptWindow? Window(IReadOnlyList<ChatExcerptMessage> messages, int? messageId, int before, int after)
    {
        int index;

        if (messageId is { } id)
        {
            var found = messages.ToList().FindIndex(m => m.MessageId == id);
            if (found < 0)
            {
                return null;
            }

            index = found;
        }
        else
        {
            // A match that came from the title rather than a message: lead with the start of the chat.
            before = 0;
            index = 0;
        }

        var from = Math.Max(0, index - before);
        var to = Math.Min(messages.Count - 1, index + after);

        var slice = messages.Count == 0
            ? []
            : messages.ToList().Skip(from).Take(to - from + 1).ToList();

        return new ChatExcerptWindow(
            slice,
            from <= 0 ? null : messages[from - 1].MessageId,
            to >= messages.Count - 1 ? null : messages[to + 1].MessageId);
    }

    /// <summary>
    /// What a role means to the person asking.
    ///
    /// Stored as the enum value, which is not readable in JSON.
    /// </summary>
    public static string RoleName(Role role) => role switch
    {
        Role.Owner => nameof(Role.Owner).ToLowerInvariant(),
        Role.Contributor => nameof(Role.Contributor).ToLowerInvariant(),
        Role.Viewer => nameof(Role.Viewer).ToLowerInvariant(),
        _ => role.ToString().ToLowerInvariant()
    };
}
