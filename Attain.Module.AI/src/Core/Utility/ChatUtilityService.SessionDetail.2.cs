/*
 * Loads one chat session with its visible messages, their attachments and tool calls, then turns
 * it into a model that carries the caller's role in the session and the individuals linked to it.
 * A second method lists a session's attachments by id and file name. Both methods read through Db,
 * and only GetSessionAsync needs a current account context.
 */
using Attain.Contract.Context;
using Attain.Contract.Enums;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Enums;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Storage;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.AI.Core.Utility
{
    [ServiceExport(
        typeof(IChatUtilityService),
        typeof(IAiCoreUtilityService),
        DependencyScope.Transient
    )]
    public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
    {
        public async Task<ChatSessionModel?> GetSessionAsync(int sessionId, CancellationToken cancellationToken)
        {
            // The query never runs without an account context, because its id is needed both for
            // the role lookup and for building the model.
            var accountContext = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");

            // Messages whose Role starts with "dropped/" are excluded. The filter is repeated word
            // for word on the second Include because EF Core rejects different filters on the same
            // navigation, so attachments and tool calls load for the same message set.
            var session = await Db.Set<GAIChatSession>()
                .Include(s => s.Messages.Where(m => !m.Role.StartsWith("dropped/")))
                    .ThenInclude(m => m.Attachments)
                .Include(s => s.Messages.Where(m => !m.Role.StartsWith("dropped/")))
                    .ThenInclude(m => m.ToolCalls)
                .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken);

            // A missing session throws instead of returning null.
            if (session is null)
            {
                throw new InvalidOperationException("Chat session not found.");
            }

            var role = await GetRoleInSessionAsync(session, accountContext, cancellationToken);

            var model = session.ToModelWithMessages(accountContext.Id, Db);
            model.Role = role;

            // All link types are read into memory once, so each link below is matched without
            // another query.
            var indLinkTypes = await Db.Set<REFLinkType>()
                .AsNoTracking()
                .Select(lt => new {
                    lt.Id,
                    lt.InternalRef,
                    lt.Title,
                })
                .ToListAsync(cancellationToken);

            var indLinks = await Db.Set<GAIChatToInd>()
                .Include(x => x.Ind)
                    .ThenInclude(i => i.Status)
                .Include(x => x.Role)
                .Where(x => x.ChatId == sessionId)
                .ToListAsync(cancellationToken);

            foreach (var link in indLinks)
            {
                // Get the type of ind as defined in the link types
                int internalRef = link.Role?.Mask == Role.Moderator ? 8 : (link.Role?.Mask == Role.Observer ? 7 : 14);
                // A Moderator mask maps to InternalRef 8, an Observer mask to 7, and anything
                // else, including a null Role, to 14. If no link type has that ref, the model gets
                // "Unknown" and id 0.
                var linkType = indLinkTypes.FirstOrDefault(lt => lt.InternalRef == internalRef);
                
                model.IndLinks.Add(new ChatIndLinkModel
                {
                    Id = link.Id,
                    IndId = link.IndId,
                    ChatId = link.ChatId,

                    Title = link.Ind.GetIndTitle(),
                    Status = link.Ind?.Status?.ToStaItemModel(),

                    LinkType = linkType?.Title ?? "Unknown",
                    LinkTypeId = linkType?.Id ?? 0
                });
            }

            return model;
        }

        public async Task<List<(int Id, string FileName)>> GetAttachmentsAsync(int sessionId, CancellationToken cancellationToken)
        {
            // Attachments are matched through their message's SessionId with no role filter, so
            // ones on "dropped/" messages are included. A null file name becomes an empty string,
            // and Distinct removes repeated id and name pairs.
            var attachments = await Db.Set<GAIChatAttachment>()
                .AsNoTracking()
                .Where(a => a.Message != null && a.Message.SessionId == sessionId)
                .Select(a => new
                {
                    a.Id,
                    FileName = a.FileName ?? string.Empty
                })
                .Distinct()
                .ToListAsync(cancellationToken);

            return attachments.Select(x => (x.Id, x.FileName)).ToList();
        }
    }
}
