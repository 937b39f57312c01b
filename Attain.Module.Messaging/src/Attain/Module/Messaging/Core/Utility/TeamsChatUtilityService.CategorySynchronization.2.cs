/*
 * Synchronizes a stored Teams chat with the live chat fetched through _teamsChatApiHelper, and the
 * category chooses the steps. A fetch that returns null or carries an error is logged and ends the
 * call, so no step sees it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract;
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Module.Messaging.Contract;
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Repository;

namespace Attain.Module.Messaging.Core.Utility
{
    public partial class TeamsChatUtilityService
    {
        public async Task SynchronizeChatAsync(TeamsChatMessageCategory category, string chatId)
        {
            // Null when no row has this ChatId, and passed to the steps as is.
            var chat = await Db.Set<MSGTeamsChat>().FirstOrDefaultAsync(x => x.ChatId == chatId);

            // Get from Graph API
            var chatData = await _teamsChatApiHelper.GetTeamsChatAsync(chatId, true);
            // The if governs the whole try, whose exception exists only to be logged before the
            // early return.
            if (chatData == null || chatData.error != null)
                try
                {
                    throw new MelritiaException($"Error getting Teams Chat: {chatData?.error ?? "Graph API returned null"}");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                    return;
                }

            // Chats and Participants sync their own data and then the messages; any category not
            // listed does nothing.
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
