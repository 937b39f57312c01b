/*
 * Lists the chat sessions the signed-in user can see, newest activity first, with each session's
 * role and management rights. It resolves the caller's individual id from the account context and
 * loads matching sessions with their latest message time. A second query fetches the caller's role
 * masks for those sessions, and the two are merged in memory.
 */
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Attain.Contract;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Role = Attain.Contract.Enums.Role;

namespace Attain.Module.AI.Core.Utility
{
	public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
	{
		public async Task<List<ChatSessionModel>> GetSessionsAsync(int accountId, bool includeHidden, CancellationToken cancellationToken)
		{
			var context = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
			// Acting as a proxy falls back to the non-proxy account's individual; the id is 0 when
			// neither is positive.
			var indId = context.IndividualId > 0
				? context.IndividualId
				: (context.IsProxy && context.NonProxyAccount?.IndividualId > 0 ? context.NonProxyAccount.IndividualId : 0);

			// A session matches when the account is its participant or the individual is linked to
			// it; LastMessageAt is null for a session without messages.
			var sessions = await Db.Set<GAIChatSession>()
				.AsNoTracking()
				.Where(s =>
					s.ParticipantId == accountId ||
					s.IndLinks.Any(l => l.IndId == indId))
				.Where(s => includeHidden || !s.Hidden)
				.Select(s => new
				{
					Session = s,
					LastMessageAt = s.Messages.Max(m => (DateTime?)m.Timestamp)
				})
				.OrderByDescending(x => x.LastMessageAt)
				.ToListAsync(cancellationToken);

			var sessionIds = sessions.Select(s => s.Session.Id).ToArray();
			var roles = await Db.Set<GAIChatToInd>()
				.AsNoTracking()
				.Where(x => sessionIds.Contains(x.ChatId) && x.IndId == indId)
				.Select(x => new { x.ChatId, Mask = x.Role.Mask })
				.ToListAsync(cancellationToken);

			return sessions
				.Select(s =>
				{
					// Sessions with no link row for this individual get Role.None.
					var role = roles.FirstOrDefault(r => r.ChatId == s.Session.Id)?.Mask ?? Role.None;
					// CanManage needs the Owner flag, or being the participant plus any User bit,
					// whereas IsOwner below reflects participation alone.
					var isOwner =
						role.HasFlag(Role.Owner) ||
						(s.Session.ParticipantId == accountId && (role & Role.User) != 0);

					return new ChatSessionModel
					{
						Id = s.Session.Id,
						Name = s.Session.Name,
						Type = s.Session.Type,
						Hidden = s.Session.Hidden,
						LastMessageAt = s.LastMessageAt,
						Role = role,
						Visibility = s.Session.Visibility,
						IsOwner = s.Session.ParticipantId == accountId,
						CanManage = isOwner
					};
				})
				.ToList();
		}
	}
}
