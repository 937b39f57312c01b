/*
 * Reads chat sessions for the current account. GetSessionAsync requires an account context, loads
 * the session with its non-dropped messages and their attachments and tool calls, and converts it
 * to a model. It then adds the caller's role and one link entry per linked record, resolving each
 * link's type from a list loaded once. GetSessionAttachmentIdsAsync runs a separate read-only
 * query that returns id and file name pairs for a session's attachments. The two methods share
 * only the Db context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Attain.Module.AI.Converters.M2E;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.Sources.Contract.Models;
using Attain.Storage.Entities;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using UglyToad.PdfPig;
using DocumentFormat.OpenXml.Wordprocessing;
using Attain.Core.Contract;
using System.Web;
using System.Data;
using System.Collections.Concurrent;

namespace Attain.Module.AI.Core.Utility
{
    public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService, IServiceWithCache
    {
        // 1. GET SESSION
        public async Task<ChatSessionModel> GetSessionAsync(int sessionId, CancellationToken cancellationToken)
        {
            // Fails before any database work when there is no account context, so the role lookup
            // and model conversion below can rely on accCtx.
            var accCtx = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
            // The same message filter is repeated so that both the attachments and tool calls
            // paths load only messages whose role does not start with "dropped/".
            var session = await Db.Set<GAIChatSession>()
                .Include(s => s.Messages.Where(m => !m.Role.StartsWith("dropped/")))
                    .ThenInclude(m => m.Attachments)
                .Include(s => s.Messages.Where(m => !m.Role.StartsWith("dropped/")))
                    .ThenInclude(m => m.ToolCalls)
                .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken);

            // An unknown id throws here rather than returning null, so callers never receive an
            // empty model.
            if (session == null) throw new InvalidOperationException("Chat session not found.");

            var role = await GetRoleInSessionAsync(session, accCtx, cancellationToken);
            var result = session.ToModelWithMessages(accCtx.Id, Db);
            result.Role = role;

            // Loads all link types in one query so the loop below matches them in memory instead
            // of querying once per link.
            var linkTypes = await Db.Set<REFLinkType>().AsNoTracking()
                .Select(lt => new 
                { 
                    lt.Id,
                    lt.InternalRef,
                    lt.Title
                })
                .ToListAsync(cancellationToken);

            var links = await Db.Set<GAIChatToInd>().Include(x => x.Ind).ThenInclude(i => i.Status).Include(x => x.Role)
                .Where(x => x.ChatId == sessionId).ToListAsync(cancellationToken);
            // A role mask of Assignee maps to InternalRef 8 and ShareRead maps to 7. Any other
            // mask, or a link with no role, maps to 14.
            foreach (var link in links)
            {
                // Role, Sharewith, Assignee.
                int internalRef = link.Role?.Mask == Role.Owner ? 8 : link.Role?.Mask == Role.Collaborator ? 7 : 14;
                // If no link type has that InternalRef, the entry gets LinkTypeId 0 and the title
                // "Unknown". If several match, the first is used.
                var linkType = linkTypes.FirstOrDefault(lt => lt.InternalRef == internalRef);
                result.IndLinks.Add(new ChatIndLinkModel 
                { 
                    Id = link.Id, 
                    IndId = link.IndId, 
                    ChatId = link.ChatId, 
                    Title = Attain.Storage.Entities.CORIndExtensions.GetIndTitle(link.Ind),
                    Status = link.Ind?.Status?.ToStaItemModel(),
                    LinkTypeId = linkType?.Id ?? 0 ,
                    LinkType = linkType?.Title ?? "Unknown",
                });
            }

            return result;
        }

        // 2. GET SESSION ATTACHMENT IDS
        public async Task<List<(int id, string fileName)>> GetSessionAttachmentIdsAsync(int sessionId, CancellationToken cancellationToken)
        {
            // Unlike GetSessionAsync, this query does not filter on message role, so it also
            // returns attachments of dropped messages.
            var attachments = await Db.Set<GAIChatAttachment>().AsNoTracking()
                .Where(a => a.Message != null && a.Message.SessionId == sessionId)
                .Select(a => new { a.Id, FileName = a.FileName ?? string.Empty })
                .Distinct()
                .ToListAsync(cancellationToken);
                
            // An unknown session yields an empty list rather than an exception, and a null file
            // name comes back as an empty string.
            return attachments.Select(x => (id: x.Id, fileName: x.FileName)).ToList();
        }
    }
}
