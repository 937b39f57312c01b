/*
 * Pulls one Teams chat from the chat API and mirrors it into the local MSGTeamsChat table.
 * SynchronizeAsync fetches the chat, derives its conversation identity type, and looks up a row by
 * external id plus that type. A missing row is created with placeholder values, registered in the
 * account context's chat list and saved before SynchronizeChatAsync copies in the real topic and
 * serialized payload. For an existing row, the cached entry is refreshed after synchronizing.
 * SynchronizeChatAsync writes to the database only when the title or data changed.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Utility;
using Attain.Module.Messaging.Contract.Models.Request.Teams;
using Attain.Module.Messaging.Contract.Models.Response.Teams.Chat;
using Attain.Module.Messaging.Core.Event;
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage;
using Attain.Storage.Entities;
using Attain.Storage.Service;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Module.Messaging.Core.Utility
{
    public partial class TeamsChatUtilityService : MessagingCoreUtilityService, ITeamsChatUtilityService
    {
        [LogBefore("synchronize Teams chat with external id: #'{chatId}'")]
        public async Task SynchronizeAsync(string chatId)
        {
            if (chatId == null)
            {
                throw new ArgumentNullException(nameof(chatId));
            }

            var chat = await this.Api.ChatClient.Chats[chatId].GetAsync();

            if (chat == null)
            {
                return;
            }

            // A type string that does not map to a known value falls back to Unknown, so the
            // lookup and any new row still carry a type.
            var conversationIdentityType = chat.AdditionalData["@odata.type"].ToString().ToConversationIdentityType() ?? ConversationIdentityType.Unknown;

            // Matching on both external id and type means the same id seen under a different type
            // produces a separate row.
            MSGTeamsChat msgTeamsChat = Db.Set<MSGTeamsChat>().FirstOrDefault(c => c.ExternalId == chatId && c.ConversationIdentityType == conversationIdentityType);

            if (msgTeamsChat == null)
            {
                // The placeholder title and data normally differ from the real ones, so the
                // following SynchronizeChatAsync call overwrites both.
                msgTeamsChat = new MSGTeamsChat() { ConversationIdentityType = conversationIdentityType, ExternalId = chatId, Title = "[unknown Teams chat]", Data = "[Teams chat data]", TypeId = GetTeamsChatTypeIdByConversationIdentityType(conversationIdentityType), UpdatedAt = DateTime.UtcNow, SyncedAt = DateTime.UtcNow };
                Db.Add(msgTeamsChat);

                var teamsChats = AccountContext.GetTeamsChats();
                if (!teamsChats.Contains(chatId))
                {
                    teamsChats.Add(chatId);
                    AccountContext.SetTeamsChats(teamsChats);
                }

                // Saving here first gives the row its database Id, which SynchronizeChatAsync uses
                // to find linked notes and the log entry reports.
                await Db.SaveChangesAsync();

                await SynchronizeChatAsync(msgTeamsChat, chat);

                Logger.LogInformation(new EventLog(Enums.EventType.TeamsChatSynchronization, msgTeamsChat.Id.ToString()).Info("New Teams chat added to caches").Source(this));

                // Newly created rows skip the cache refresh below.
                return;
            }

            await SynchronizeChatAsync(msgTeamsChat, chat);

            var cache = Cache.GetAll<MSGTeamsChat>();

            //update cache only if chat was successfully synchronized
            if (Cache.TryGetValue(msgTeamsChat.ExternalId, out ICached cached))
            {
                // The cached entry is updated with the tracked entity only when the cache already
                // holds this external id.
                cache[msgTeamsChat.ExternalId].Cache.UpdateValue(msgTeamsChat);
            }
        }

        [LogBefore("chat synchronization of teams chat id #'{msgTeamsChat.Id}'")]
        private async Task SynchronizeChatAsync(MSGTeamsChat msgTeamsChat, dynamic chat)
        {
            if (msgTeamsChat == null)
            {
                throw new ArgumentNullException(nameof(msgTeamsChat));
            }

            if (chat == null)
            {
                throw new ArgumentNullException(nameof(chat));
            }

            var accountContext = AccountContext.Service.Get();

            if (accountContext == null)
            {
                accountContext = new AccountContextModel();
            }

            // An empty or missing account context is given Id 1 and RoleId 1 and stored back
            // through the service before any database work.
            if (accountContext.Id == 0)
            {
                accountContext.Id = 1;
                accountContext.RoleId = 1;

                AccountContext.Service.Set(accountContext);
            }

            bool updateDb = false;

            string topic = (string)chat.topic;

            if (msgTeamsChat.Title != topic)
            {
                msgTeamsChat.Title = topic;
                updateDb = true;

                // Only the most recently modified note linked to this chat is rewritten to record
                // the title change.
                CORNote note = await Db.Set<CORNoteToTeamsChat>().Include(n => n.Note).Where(n => n.TeamsChatId == msgTeamsChat.Id).Select(n => n.Note).OrderByDescending(n => n.ModifiedAt).FirstOrDefaultAsync();

                if (note != null)
                {
                    note.Title = "Changed chat title to '" + msgTeamsChat.Title + "'";
                    note.Meta = "Chat title synchronized";
                    note.Description = topic;
                    Db.Update(note);
                }
            }

            // The whole chat object is serialized and compared as a string, so a change in any
            // field, not just the topic, triggers a save.
            dynamic json = JsonConvert.SerializeObject(chat);

            if (msgTeamsChat.Data != json)
            {
                msgTeamsChat.Data = (string)json;
                updateDb = true;
            }

            // One save covers the title, note and data changes together.
            if (updateDb)
            {
                Db.Update(msgTeamsChat);
                await Db.SaveChangesAsync();
            }
        }
    }
}
