/*
 * Lists the chat sessions that the current account can reach, ordered by most recent activity.
 * Access is filtered by ChatSessionAccess.AccessibleTo, which takes both the accountId argument
 * and the individual id of the current account. Hidden sessions are left out unless includeHidden
 * is set. A second query reads this individual's role links for the listed sessions, and each
 * session entity is then converted to a model.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Chats;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Storage;
using Attain.Storage;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Attain.Core.Contract;
using Microsoft.Extensions.DependencyInjection;


namespace Attain.Module.AI.Core.Utility
{

    [ServiceExport(typeof(IChatUtilityService), typeof(IAiCoreUtilityService), DependencyScope.Scoped)]
    public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
    {


        public async Task<List<ChatSessionModel>> List(int accountId, bool includeHidden, CancellationToken cancellationToken)
        {
            // The null-forgiving operator does not skip the ?? check, so a missing account context
            // still throws before any query runs.
            var account = AccountContext.Current! ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
            // Together with the accountId argument, this individual id decides which sessions pass
            // the access filter.
            var indId = ChatSessionAccess.IndividualOf(account);

            // A session with no messages gets a null LastMessageAt, so where it sorts depends on
            // how the database orders nulls in a descending sort.
            var sessions =
            await
            Db.Set<GAIChatSession>().AsNoTracking().Where(ChatSessionAccess.AccessibleTo(accountId, indId))
            .Where(s => includeHidden || !s.Hidden)
            .Select(s => new
            {
                Session = s,
                LastMessageAt = s.Messages.Max(m => (DateTime?)m.Timestamp)
            })
            .OrderByDescending(x => x.LastMessageAt)
            .ToListAsync(cancellationToken);

            // The ids of the sessions already found limit the role lookup below to this result
            // set.
            var sessionIds = sessions.Select(s => s.Session.Id).ToArray();


            // Secondary UI info only
            var roles = await Db.Set<GAIChatToInd>().AsNoTracking()
                .Where(x => sessionIds.Contains(x.ChatId) && x.IndId == indId)
                .Select(x => new { x.ChatId, x.Role.Mask })
                .ToListAsync(cancellationToken);

            // Only the session entities are converted, and they keep the descending last-message
            // order from the first query.
            return sessions.Select(s => s.Session.ToModel()).ToList();
        }

    }
}
