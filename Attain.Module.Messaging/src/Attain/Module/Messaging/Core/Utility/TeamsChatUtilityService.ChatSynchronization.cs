/*
 * Keeps a stored Teams chat record in step with chat data from the platform. SynchronizeAsync
 * hands the records matching an external chat id to the inherited collection synchronizer.
 * SynchronizeChatAsync compares one record with a dynamic chat object: a changed topic updates the
 * title and rewrites the newest linked note, and a changed serialized payload replaces the stored
 * data. One shared flag means the context is saved at most once per call.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Entities;

namespace Attain.Module.Messaging.Core.Utility
{
    [ServiceFilter]
    public partial class TeamsChatUtilityService : MessagingCoreUtilityService, ITeamsChatUtilityService
    {
        [LogBefore("synchronize Teams chat with external id: #'{chatId}'")]
        public async System.Threading.Tasks.Task SynchronizeAsync(string chatId)
        {
            await SynchronizeCollectionAsync(
                count: 1,
                getEntities: () => Db.Set<MSGTeamsChat>().Where(tc => tc.ChatId == chatId),
                processEntityAsync: async (messaging, msgTeamsChat, index) =>
                {
                    return null;
                }
            );
        }

        [LogBefore("chat synchronization of teams chat id #'{msgTeamsChat.Id}'")]
        private async System.Threading.Tasks.Task SynchronizeChatAsync(MSGTeamsChat msgTeamsChat, dynamic chat)
        {
            if (msgTeamsChat == null)
                throw new ArgumentNullException(nameof(msgTeamsChat));

            if (chat == null)
                throw new ArgumentNullException(nameof(chat));

            var account = AccountContext.Service.Get();

            if (account == null)
                account = new AccountContextModel();

            // An account with Id 0 gets Id 1 and RoleId 1 and is written back to the context so
            // the rest of the call sees it.
            if (account.Id == 0)
            {
                account.Id = 1;
                account.RoleId = 1;
                AccountContext.Service.Set(account);
            }

            var updateDb = false;

            string topic = chat.topic;

            // String inequality is ordinal, so a case-only change counts; a chat without a topic
            // (one-on-one) keeps its title, as at creation (the title is required).
            if (topic != null && msgTeamsChat.Title != topic)
            {
                msgTeamsChat.Title = topic;
                updateDb = true;
                // Only the linked note with the latest ModifiedAt is rewritten.
                var note = await Db.Set<CORNoteToTeamsChat>()
                    .Include(n => n.Note)
                    .Where(n => n.TeamsChatId == msgTeamsChat.Id)
                    .Select(n => n.Note)
                    .OrderByDescending(n => n.ModifiedAt)
                    .FirstOrDefaultAsync();

                if (note != null)
                {
                    note.Title = $"Changed chat title to '{msgTeamsChat.Title}'";
                    note.Meta = $"Chat title synchronized";
                    note.Description = topic;
                    Db.Update(note);
                }
            }

            // Serializing the whole chat means any field change marks the record dirty.
            dynamic chatData = JsonConvert.SerializeObject(chat);

            if (msgTeamsChat.Data != chatData)
            {
                msgTeamsChat.Data = chatData;
                updateDb = true;
            }

            // When neither title nor data changed, nothing is written.
            if (updateDb)
            {
                Db.Update(msgTeamsChat);
                await Db.SaveChangesAsync();
            }
        }
    }
}
