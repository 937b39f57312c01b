/*
 * Converts stored chat session entities into session models. ToModel builds a shallow model whose
 * message and link lists are empty. ToModelWithMessages also converts each message with
 * ToModelLight, then folds feedback-marker messages (roles feedback/up and feedback/down) onto the
 * messages they reference and drops the markers from the list. Both variants deserialize the
 * options JSON the same way. In the full variant, LastUpdated comes from the newest message rather
 * than the session row.
 */
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Attain.Storage;
using Attain.Storage.Contract;
using Newtonsoft.Json;

namespace Attain.Module.AI.Converters.E2M;

public static class GAIChatSessionExtensions
{
    public static ChatSessionModel? ToModel(this GAIChatSession? session)
    {
        if (session == null)
            return null;

        return new ChatSessionModel
        {
            Id = session.Id,
            Title = session.Title ?? string.Empty,
            CreatedDate = session.CreatedAt,
            LastUpdated = session.ModifiedAt,
            ParticipantId = session.ParticipantId,
            Hidden = session.Hidden,
            Options = DeserializeOptions(session.Options),
            Role = session.Role,
            Messages = new List<ChatMessageModel>(),
            IndLinks = new List<ChatIndLinkModel>()
        };
    }

    public static ChatSessionModel? ToModelWithMessages(this GAIChatSession? session, int accId, AttainDbContext db)
    {
        if (session == null)
            return null;

        // A null Messages collection becomes an empty list, so the folding and ordering below run
        // over nothing.
        var messages = session.Messages?
            .Select(x => x.ToModelLight(accId, db))
            .ToList() ?? new List<ChatMessageModel>();

        // Fold the feedback markers onto their targets; discard the markers themselves.
        var retainedMarkers = messages.Where(m => IsActiveFeedbackRole(m.Role)).ToList();
        if (retainedMarkers.Count > 0)
        {
            // ToDictionary throws if two non-marker messages share an Id.
            var regular = messages.Where(m => !IsActiveFeedbackRole(m.Role)).ToDictionary(m => m.Id);
            foreach (var marker in retainedMarkers)
            {
                var feedback = TryParseFeedback(marker);
                // A marker is skipped without error if its body does not parse or its target is
                // missing or is itself a marker. If two markers name the same target, the later
                // one in list order wins.
                if (feedback != null && regular.TryGetValue(feedback.TargetMessageId, out var target))
                    target.Feedback = feedback;
            }
            messages = messages.Where(m => !IsActiveFeedbackRole(m.Role)).ToList();
        }

        // With messages stamped T1 < T2, LastUpdated is T2. With no messages it falls back to
        // ModifiedAt.
        return new ChatSessionModel
        {
            Id = session.Id,
            Title = session.Title ?? string.Empty,
            CreatedDate = session.CreatedAt,
            ParticipantId = session.ParticipantId,
            Hidden = session.Hidden,
            Options = DeserializeOptions(session.Options),
            Role = session.Role,
            Messages = messages,
            IndLinks = new List<ChatIndLinkModel>(),
            LastUpdated = messages
                .OrderByDescending(x => x.Timestamp)
                .FirstOrDefault()?.Timestamp
                ?? session.ModifiedAt
        };
    }

    private static bool IsActiveFeedbackRole(string? role) =>
        role == "feedback/up" || role == "feedback/down";

    private static ChatMessageFeedbackModel? TryParseFeedback(ChatMessageModel marker)
    {
        if (string.IsNullOrWhiteSpace(marker.Content)) return null;
        ChatMessageFeedbackModel? model;
        // Only JsonException is caught, so malformed JSON yields null. Other exception types still
        // propagate.
        try { model = JsonConvert.DeserializeObject<ChatMessageFeedbackModel>(marker.Content); }
        catch (JsonException) { return null; }
        // A TargetMessageId of zero or below means the marker has no usable target.
        if (model == null || model.TargetMessageId <= 0) return null;
        // The vote is taken from the marker's role and replaces any vote value in the JSON body.
        model.Vote = marker.Role == "feedback/down" ? ChatFeedbackVote.Down : ChatFeedbackVote.Up;
        return model;
    }

    public static List<ChatSessionModel> ToModel(this IEnumerable<GAIChatSession>? sessions)
    {
        if (sessions == null)
            return new List<ChatSessionModel>();

        return sessions
            .Select(s => s.ToModel())
            .ToList();
    }

    /// <summary>
    /// Null or empty input gives null. Malformed JSON is not caught here and throws out of the
    /// caller's conversion.
    /// </summary>
    private static ChatSessionOptionsModel? DeserializeOptions(string? optionsJson)
    {
        if (string.IsNullOrEmpty(optionsJson))
            return null;

        return JsonConvert.DeserializeObject<ChatSessionOptionsModel>(optionsJson);
    }
}
