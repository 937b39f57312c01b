/*
 * Handles Graph change notifications and chat subscriptions. ProcessSubscriptionDataAsync goes
 * through each notification, fetches the full message for each chat message that was not deleted,
 * and lets MessageProcessor classify it. When the message is classified, the whole chat is
 * synchronized, and the converted message is returned keyed by the chat part of the resource path.
 * SubscribeToChatAsync creates a Graph subscription and replaces the stored subscription rows of
 * the chat with it. CreateWarnMessageAsync builds the system message that is added after a
 * participant is put back into a chat.
 */
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Attain.Module.Messaging.Core.Utility
{
    public partial class TeamsChatUtilityService : MessagingCoreUtilityService, ITeamsChatUtilityService
    {
        /// <summary>
        /// Only adds the message to the context; the caller saves it. FirstAsync throws when the
        /// participant's chat row does not exist.
        /// </summary>
        [LogBefore("creating participant restored warn message for participant id #'{msgParticipant.Id}'")]
        private async Task CreateWarnMessageAsync(MSGTeamsChatParticipant msgParticipant)
        {
            if (msgParticipant == null)
                throw new ArgumentNullException(nameof(msgParticipant));

            JObject msgContent = new JObject
            {
                ["contentType"] = "html",
                ["content"] = $"<p>Participant <strong>{System.Net.WebUtility.HtmlEncode(msgParticipant.DisplayName)}</strong> deleted outside Attain has been restored automatically.</p>"
            };

            // Data follows the shape of a Graph members-added event whose initiator is an
            // application, with id "0". The display name is HTML-encoded before it goes into the
            // markup.
            JObject data = new JObject
            {
                ["id"] = "0",
                ["chatId"] = await Db.Set<MSGTeamsChat>().Where(c => c.Id == msgParticipant.TeamsChatId).Select(c => c.ChatId).FirstAsync(),
                ["importance"] = "normal",
                ["body"] = msgContent,
                ["eventDetail"] = new JObject
                {
                    ["@odata.type"] = "#microsoft.graph.membersAddedEventMessageDetail",
                    ["initiator"] = new JObject
                    {
                        ["application"] = new JObject
                        {
                            ["@odata.type"] = "#microsoft.graph.teamworkApplicationIdentity",
                            ["applicationType"] = "aadApplication",
                        }
                    }
                }
            };

            // CreatedBy 0 marks no user as the sender. Content holds the body JSON, and Preview
            // holds the same HTML text.
            MSGTeamsChatMessage eventMessage = new MSGTeamsChatMessage()
            {
                TeamsChatId = msgParticipant.TeamsChatId,
                // an id of its own: (TeamsChatId, TeamsMessageId) is unique, so a second warn message of the chat with an empty id would not save
                TeamsMessageId = Guid.NewGuid().ToString("N"),
                CreatedAt = DateTime.UtcNow,
                CreatedBy = 0,
                Content = JsonConvert.SerializeObject(msgContent),
                Preview = $"<p>Participant <strong>{System.Net.WebUtility.HtmlEncode(msgParticipant.DisplayName)}</strong> deleted outside Attain has been restored automatically.</p>",
                Data = JsonConvert.SerializeObject(data),
            };
            await Db.AddAsync(eventMessage);
        }

        [LogBefore("process subscription data from Graph API payload")]
        public async Task<IEnumerable<KeyValuePair<string, TeamsChatMessageModel>>> ProcessSubscriptionDataAsync(JObject payload)
        {
            if (payload == null)
                throw new ArgumentNullException(nameof(payload), "Subscription payload data must be a non-null instance of " + typeof(JObject).FullName + ".");

            List<KeyValuePair<string, TeamsChatMessageModel>> result = new List<KeyValuePair<string, TeamsChatMessageModel>>();
            
            // A payload without "value" yields an empty result.
            if (payload.ContainsKey("value"))
            {
                foreach (dynamic apiEntry in ((dynamic)payload).value)
                {
                    string? changeType = apiEntry.changeType;
                    string? resource = apiEntry.resource;
                    JObject? resourceData = null;
                    string? resourceType = null;

                    if (apiEntry.ContainsKey("resourceData"))
                    {
                        resourceData = apiEntry.resourceData;

                        if (resourceData != null && resourceData.ContainsKey("@odata.type"))
                        {
                            resourceType = (string?)resourceData["@odata.type"];
                        }
                    }

                    // A notification without a change type, resource, resource data or data type
                    // is logged together with the whole payload and skipped.
                    if (changeType == null || resourceData == null || resourceType == null || resource == null)
                    {
                        Log.Warning("[Graph API] Unhandled subscription payload: " + JsonConvert.SerializeObject(payload));
                        
                        continue;
                    }

                    // The path "chats('c1')/messages('m1')" gives "c1" in teamsChatId and "m1" in
                    // chatId. When the path does not match, both are null.
                    Regex regex = new Regex(@"chats\('([^']+)'\)/messages\('([^']+)'\)");
                    var match = regex.Match(resource);
                    string? teamsChatId = match.Success ? match.Groups[1].Value : null;
                    string? chatId = match.Success ? match.Groups[2].Value : null;
                    switch (resourceType)
                    {
                        // The data type is compared exactly, including case.
                        case "#Microsoft.Graph.chatMessage":

                            // A deleted notification adds nothing. For any other change type the
                            // message is fetched again, because the notification carries only ids.
                            if (changeType != "deleted") // Update
                            {
                                object rawMessage = await _teamsChatApiHelper.GetTeamsChatMessageAsync(teamsChatId, chatId);
                                TeamsChatMessageCategory resultMessageCategory = await MessageProcessor.ProcessMessageAsync(rawMessage as JObject);
                                // Category None means the message calls for no full
                                // synchronization of the chat.
                                if (resultMessageCategory != TeamsChatMessageCategory.None)
                                    await SynchronizeChatAndAllDataAsync(teamsChatId, resultMessageCategory);

                                TeamsChatMessageModel converted = E2MConverter.ChatToModel(rawMessage);

                                // The same chat can appear several times in the result, once per
                                // notification.
                                result.Add(new KeyValuePair<string, TeamsChatMessageModel>(teamsChatId, converted));
                            }

                            break;
                        default:
                            Log.Warning("[Graph API] Unhandled subscription resource type: " + resourceType + ". Payload: " + JsonConvert.SerializeObject(payload));
                            
                            break;
                    }

                }
            }

            return result;
        }

        [LogBefore("subscribing to teams chat id #'{teamsChatId}' and chat id #'{chatId}'")]
        public async Task SubscribeToChatAsync(int teamsChatId, string chatId)
        {
            // The subscription lifetime comes from settings, in hours, and also serves as the
            // fallback expiry below.
            Double timespanHours = Db.Set<REFSetting>().GetSetting<Double>(x => x.TeamsChatSubscriptionTimespanHours);

            var subscription = await _teamsChatApiHelper.SubscribeAsync(chatId, timespanHours);

            // The three checks reject, in order, a null result, a Graph error object, and any
            // result that is not a JObject with an "id".
            if (subscription == null)
            {
                throw new AttainException("Error subscribing to Teams Chat: Graph API returned null");
            }
            if (subscription is JObject errorJob && errorJob["error"] != null)
            {
                throw new AttainException($"Error subscribing to Teams Chat: {errorJob["error"]}");
            }
            if (subscription is not JObject sub || sub["id"] == null)
            {
                throw new AttainException("Error subscribing to Teams Chat: Invalid response format");
            }

            // The old rows are removed only after Graph has accepted the new subscription. Their
            // removal and the new row are saved together in one SaveChangesAsync.
            List<MSGTeamsChatSubscription>? oldSubscriptions = await Db.Set<MSGTeamsChatSubscription>().Where(x => x.TeamsChatId == teamsChatId).ToListAsync();
            if (oldSubscriptions?.Count > 0)
            {
                Db.RemoveRange(oldSubscriptions);
            }

            MSGTeamsChatSubscription model = new MSGTeamsChatSubscription()
            {
                SubscriptionId = sub.Value<string>("id")!,
                TeamsChatId = teamsChatId,
                ClientState = sub.Value<string>("clientState") ?? string.Empty,
                ExpireDate = sub.Value<DateTime?>("expirationDateTime") ?? DateTime.UtcNow.AddHours(timespanHours),
                Expired = false,
                Data = JsonConvert.SerializeObject(subscription),
            };

            Db.Add(model);
            
            await Db.SaveChangesAsync();
        }

        [LogBefore("retrieve user photo from Graph API for user id: #'{userId}'")]
        public async Task<byte[]> GetUserPhotoAsync(string userId, string? size = null)
        {
            // Passes the call straight through to the API helper; size may be null.
            return await _teamsChatApiHelper.GetUserPhotoAsync(userId, size);
        }
    }
}
