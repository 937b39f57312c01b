using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Melritia.Contract;
using Melritia.Contract.Models.Messaging;
using Melritia.Core.Contract;
using Melritia.Core.Contract.Configuration;
using Melritia.Module.Messaging.Contract;
using Melritia.Module.Messaging.Storage.Entities;
using Melritia.Storage.Repository;

namespace Melritia.Module.Messaging.Core.Utility
{
    public partial class TeamsChatUtilityService
    {
        public async Task SynchronizeChatAsync(TeamsChatMessageCategory category, string chatId)
        {
            var chat = await Db.Set<MSGTeamsChat>().FirstOrDefaultAsync(x => x.ChatId == chatId);

            // Get from Graph API
            var chatData = await _teamsChatApiHelper.GetTeamsChatAsync(chatId, true);
            if (chatData == null || chatData.error != null)
                try
                {
                    throw new MelritiaException($"Error getting Teams Chat: {chatData?.error ?? "Graph API returned null"}");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                }

            switch (category)
            {
                case TeamsChatMessageCategory.Chats:
                    await SynchronizeChatAsync(chat, chatData);
                    await SynchronizeMessagesAsync(chat, chatData);
                    break;
                case TeamsChatMessageCategory.Participants:
                    await SynchronizeParticipantsAsync(chat, chatData);
                    await SynchronizeMessagesAsync(chat, chatData);
                    break;
                case TeamsChatMessageCategory.Messages:
                    await SynchronizeMessagesAsync(chat, chatData);
                    break;
            }
        }
    }
}
