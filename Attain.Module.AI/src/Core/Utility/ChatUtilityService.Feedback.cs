/*
 * Records a vote on one assistant message as a separate message row in the same session. That
 * row's role carries the vote direction and its content holds the serialized feedback model. The
 * method checks the caller's context, the target message's role and the caller's role in the
 * session before it touches any feedback rows. It finds earlier feedback by parsing the content of
 * each feedback row. Earlier feedback is retired by prefixing its role, never deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Utility
{
    public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService, IAiCoreUtilityService, IServiceWithCache
    {
        public async Task<ChatMessageFeedbackModel> SubmitFeedbackAsync(
            int messageId,
            ChatFeedbackRequest request,
            CancellationToken cancellationToken = default)
        {
            AiAttainDbContext db = Db;

            AccountContextModel? ctx = AccountContext.Current;
            if (ctx == null)
            {
                throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
            }

            GAIChatMessage target = await db.Set<GAIChatMessage>()
                .FirstOrDefaultAsync(m => m.Id == messageId, cancellationToken)
                ?? throw new InvalidOperationException($"Message #{messageId} not found.");

            // Feedback rows have roles other than "assistant", so feedback can never target
            // another feedback row.
            if (target.Role != "assistant")
            {
                throw new InvalidOperationException($"Feedback may only be registered on assistant messages (message #{messageId} has role '{target.Role}').");
            }

            GAIChatSession session = await db.Set<GAIChatSession>()
                .FirstOrDefaultAsync(s => s.Id == target.SessionId, cancellationToken)
                ?? throw new InvalidOperationException("Chat session not found.");

            Role role = await GetRoleInSessionAsync(session, ctx, cancellationToken);
            // Only the Owner and Admin roles pass; any other role is logged and refused.
            if (role != Role.Owner && role != Role.Administrator)
            {
                Log.Warning($"Unauthorized attempt to submit feedback on message #{messageId}.");
                throw new UnauthorizedAccessException("Unauthorized access.");
            }

            // Only live feedback rows are loaded, because retired rows carry the "dropped/" prefix
            // and fall outside this filter.
            List<GAIChatMessage> feedbackMessages = await db.Set<GAIChatMessage>()
                .Where(m => m.SessionId == target.SessionId
                         && (m.Role == "feedback/up" || m.Role == "feedback/down"))
                .ToListAsync(cancellationToken);

            GAIChatMessage? existing = null;
            foreach (GAIChatMessage message in feedbackMessages)
            {
                // Rows whose content does not parse give null and are skipped, and the first row
                // that names this message wins.
                ChatMessageFeedbackModel? parsed = TryParseFeedbackContent(message.Content);
                if (parsed?.TargetMessageId == messageId)
                {
                    existing = message;
                    break;
                }
            }

            // An out-of-range rating is clamped into 1–5 rather than rejected, so 7 becomes 5 and
            // 0 becomes 1; a missing rating stays null.
            int? rating = request.Rating is { } value
                ? Math.Clamp(value, 1, 5)
                : null;
            // Blank or whitespace-only comments are stored as null, and other comments are
            // trimmed.
            string? comment = string.IsNullOrWhiteSpace(request.Comment) ? null : request.Comment.Trim();

            // A null vote withdraws feedback: any earlier row is retired, no new row is written,
            // and the caller gets null.
            if (request.Vote == null)
            {
                if (existing != null)
                {
                    existing.Role = "dropped/" + existing.Role;
                    db.Set<GAIChatMessage>().Update(existing);
                    await db.SaveChangesAsync(cancellationToken);
                }

                return null!;
            }

            // Any vote other than Down is stored as an up vote.
            string roleName = request.Vote == ChatFeedbackVote.Down
                ? "feedback/down"
                : "feedback/up";

            ChatMessageFeedbackModel model = new ChatMessageFeedbackModel
            {
                TargetMessageId = messageId,
                Vote = request.Vote.Value,
                Rating = rating,
                Comment = comment
            };
            string serialized = JsonConvert.SerializeObject(model);

            // If the direction is unchanged, the existing row's content is rewritten in place and
            // its timestamp is kept.
            if (existing != null && existing.Role == roleName)
            {
                existing.Content = serialized;
                db.Set<GAIChatMessage>().Update(existing);
                await db.SaveChangesAsync(cancellationToken);
                return model;
            }

            // If the direction changed, the old row is retired and a new row is added, and the
            // single save below commits both together.
            if (existing != null)
            {
                existing.Role = "dropped/" + existing.Role;
                db.Set<GAIChatMessage>().Update(existing);
            }

            GAIChatMessage feedback = new GAIChatMessage
            {
                SessionId = target.SessionId,
                Role = roleName,
                Content = serialized,
                Timestamp = DateTime.UtcNow
            };

            db.Set<GAIChatMessage>().Add(feedback);
            await db.SaveChangesAsync(cancellationToken);
            return model;
        }
    }
}
