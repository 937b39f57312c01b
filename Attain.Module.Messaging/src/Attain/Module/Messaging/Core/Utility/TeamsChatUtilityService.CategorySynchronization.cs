/*
 * Loads the saved chat row by id and fetches the live chat from the service. The category then
 * picks which sync steps run on both values. A fetch failure is only logged, so those steps may
 * still get a null or error-bearing chat.
 */
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract.Configuration;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.Messaging.Core.Utility
{
	[ServiceFilter]
	public partial class TeamsChatUtilityService : MessagingCoreUtilityService, ITeamsChatUtilityService
	{
		public async Task SynchronizeChatAndAllDataAsync(string chatId, TeamsChatMessageCategory category)
		{
			// The result is null when no row has this ChatId, and it is passed to the sync steps
			// as is.
			MSGTeamsChat? msgteamsChat = await Db.Set<MSGTeamsChat>().FirstOrDefaultAsync(x => x.ChatId == chatId);
			dynamic teamsChat = await _teamsChatApiHelper.GetTeamsChatAsync(chatId, true);
			if (teamsChat == null || teamsChat.error != null)
			{
				try
				{
					// The exception is built and caught at once only to log it.
					throw new AttainException($"Error getting Teams Chat: {teamsChat?.error ?? "Graph API returned null"}");
				}
				catch (Exception e)
				{
					Log.Error(e, e.Message);
				}
			}

			switch (category)
			{
				case TeamsChatMessageCategory.Chat:
					await SynchronizeChatAsync(msgteamsChat, teamsChat);
					await SynchronizeMessagesAsync(msgteamsChat, teamsChat);
					break;
				// Chat and Participants each sync their own data first and then messages; unknown
				// categories do nothing.
				case TeamsChatMessageCategory.Participants:
					await SynchronizeParticipantsAsync(msgteamsChat, teamsChat);
					await SynchronizeMessagesAsync(msgteamsChat, teamsChat);
					break;
				case TeamsChatMessageCategory.Messages:
					await SynchronizeMessagesAsync(msgteamsChat, teamsChat);
					break;
				default:
					break;
			}
		}
	}
}
