/*
 * Turns chat-service change notifications into converted message models, and keeps each chat's
 * notification subscription and restore notices in the database. ProcessSubscriptionDataAsync
 * walks each notification entry and pulls the two quoted ids out of the resource path. It then
 * fetches the full message through the API helper, lets the message processor pick a category,
 * runs the sync for that category and collects the converted model keyed by the first id.
 * SubscribeToChatAsync creates the remote subscription first and only then replaces the chat's
 * stored subscription rows, so a failed call leaves the old rows untouched. All database work goes
 * through the shared Db context.
 */
using Attain.Contract;
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Core.Storage;
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Attributes;
using Attain.Core.Contract.Configuration;
using IServiceWithCache = Attain.Core.Contract.IServiceWithCache;

namespace Attain.Module.Messaging.Core.Utility;

public partial class TeamsChatUtilityService : MessagingCoreUtilityService, ITeamsChatUtilityService
{
    /// <summary>
    /// Creates a system warn message in the chat when a participant is automatically restored due to deletion outside Attain.
    /// </summary>
    /// <param name="msgParticipant">The restored participant instance.</param>
    [LogBefore("creating participant restored warn message for participant id #'{msgParticipant.Id}'")]
    private async Task CreateWarnMessageAsync(MSGTeamsChatParticipant msgParticipant)
    {
        if (msgParticipant is null)
        {
            throw new ArgumentNullException(nameof(msgParticipant));
        }

        // The display name is HTML-encoded once and reused in the content, body and preview, so
        // markup in a participant name shows as text instead of altering the HTML.
        var displayName = WebUtility.HtmlEncode(msgParticipant.DisplayName);

        // This object holds only the body part and is what goes into Content; the fuller message
        // shape built below is stored in Data.
        var content = new JObject
        {
            ["contentType"] = "html",
            ["content"] = $"<p>Participant <strong>{displayName}</strong> deleted outside Attain has been restored automatically.</p>"
        };

        var data = new JObject
        {
            ["id"] = "0"
        };

        // FirstAsync throws when no chat row matches the participant's TeamsChatId, so the
        // participant must reference an existing chat.
        var chatId = await Db.Set<MSGTeamsChat>()
            .Where(c => c.Id == msgParticipant.TeamsChatId)
            .Select(c => c.ChatId)
            .FirstAsync();

        data["chatId"] = chatId;
        data["importance"] = "normal";
        data["body"] = new JObject
        {
            ["contentType"] = "html",
            ["content"] = $"<p>Participant <strong>{displayName}</strong> deleted outside Attain has been restored automatically.</p>"
        };
        // The eventDetail labels the message as a members-added event with an application
        // initiator, in the same JSON shape as other stored messages.
        data["eventDetail"] = new JObject
        {
            ["@odata.type"] = "#microsoft.graph.membersAddedEventMessageDetail",
            ["initiator"] = new JObject
            {
                ["application"] = new JObject
                {
                    ["@odata.type"] = "#microsoft.graph.teamworkApplicationIdentity",
                    ["applicationType"] = "aadApplication"
                }
            }
        };

        var msgChat = new MSGTeamsChatMessage
        {
            TeamsChatId = msgParticipant.TeamsChatId,
            CreatedAt = DateTime.UtcNow,
            CreatedBy = 0,
            Content = JsonConvert.SerializeObject(content),
            Preview = $"<p>Participant <strong>{displayName}</strong> deleted outside Attain has been restored automatically.</p>",
            Data = JsonConvert.SerializeObject(data)
        };

        // The message is only staged in the context and reaches the database with the next
        // SaveChangesAsync on the same Db.
        await Db.AddAsync(msgChat);
    }

    /// <summary>
    /// Processes subscription data received from Microsoft Graph API.
    /// </summary>
    /// <param name="payload">The subscription payload as a JObject.</param>
    /// <returns>A collection of tuples containing the Teams chat ID and the processed TeamsChatMessageModel.</returns>
    [LogBefore("process subscription data from Graph API payload")]
    public async Task<IEnumerable<KeyValuePair<string, TeamsChatMessageModel>>> ProcessSubscriptionDataAsync(JObject payload)
    {
        if (payload is null)
        {
            throw new ArgumentNullException(nameof(payload), $"Subscription payload data must be a non-null instance of {typeof(JObject).FullName}.");
        }

        // Results keep notification order. Deleted messages and unhandled entries add nothing, so
        // an empty list is a normal outcome.
        var processedTeamsChats = new List<KeyValuePair<string, TeamsChatMessageModel>>();

        // Through dynamic, the loop reads value, changeType, resource and resourceData as
        // properties of the JSON tokens.
        dynamic data = payload;

        // A payload without a value array is accepted and returns an empty list.
        if (data.ContainsKey("value"))
        {
            foreach (var value in data.value)
            {
                string changeType = value.changeType;
                string resource = value.resource;
                JObject resourceData = null;
                string odataType = null;

                if (value.ContainsKey("resourceData"))
                {
                    resourceData = value.resourceData;

                    if (resourceData.ContainsKey("@odata.type"))
                    {
                        odataType = (string)resourceData["@odata.type"];
                    }
                }

                // An entry missing any of the four fields is logged with the whole payload and
                // skipped, so one malformed entry does not stop the remaining ones.
                if (changeType is null || resourceData is null || odataType is null || resource is null)
                {
                    Log.Warning($"[Graph API] Unhandled subscription payload: {JsonConvert.SerializeObject(payload)}");
                    continue;
                }

                // Extract teams chat ID and message ID from resource
                var chatIdMatch = new Regex(@"chats\('([^']+)'\)/messages\('([^']+)'\)").Match(resource);
                // For a resource of chats('A')/messages('B'), teamsChatId is A and chatId is B. A
                // resource that does not match leaves both null, and they are still passed to the
                // API helper below.
                string teamsChatId = chatIdMatch.Success ? chatIdMatch.Groups[1].Value : null;
                string chatId = chatIdMatch.Success ? chatIdMatch.Groups[2].Value : null;

                // The comparison is exact and case-sensitive, so only this spelling is handled;
                // any other type reaches the warning branch.
                if (odataType == "#Microsoft.Graph.chatMessage")
                {
                    // Deleted notifications get no fetch, no sync and no result entry.
                    if (changeType != "deleted")
                    {
                        // Call API to get the message details using teamsChatId and chatId
                        var rawMessage = await _teamsChatApiHelper.GetTeamsChatMessageAsync(teamsChatId, chatId);
                        // The as cast yields null if the helper returned a token that is not a
                        // JObject.
                        var category = await MessageProcessor.ProcessMessageAsync(rawMessage as JObject);

                        // A skipped category only suppresses the sync; the message is still
                        // converted and returned.
                        if (category != TeamsChatMessageCategory.skipped)
                        {
                            await SynchronizeByMessageCategoryAsync(category, teamsChatId);
                        }

                        // Conversion works on the raw API response, independent of the category
                        // result.
                        var message = E2MConverter.ChatToModel(rawMessage);
                        processedTeamsChats.Add(new KeyValuePair<string, TeamsChatMessageModel>(teamsChatId, message));
                    }
                }
                else
                {
                    Log.Warning($"[Graph API] Unhandled subscription resource type: {odataType}. Payload: {JsonConvert.SerializeObject(payload)}");
                }
            }
        }

        return processedTeamsChats;
    }

    /// <summary>
    /// Subscribes to a Teams chat for tracking changes.
    /// </summary>
    /// <param name="teamsChatId">The numeric ID of the Teams chat.</param>
    /// <param name="chatId">The Graph API chat ID.</param>
    [LogBefore("subscribing to teams chat id #'{teamsChatId}' and chat id #'{chatId}'")]
    public async Task SubscribeToChatAsync(int teamsChatId, string chatId)
    {
        // Call Microsoft Graph API to create subscription
        var timespanHours = Db.Set<REFSetting>().GetSetting<double>(x => x.TeamsChatSubscriptionTimespanHours);
        // timespanHours comes from the reference settings and feeds both the remote subscription
        // and the local fallback expiry below.
        var subscription = await _teamsChatApiHelper.SubscribeAsync(chatId, timespanHours);

        if (subscription is null)
        {
            throw new AttainException("Error subscribing to Teams Chat: Graph API returned null");
        }

        // Check for errors in API response
        if (subscription is JObject jObj && jObj["error"] != null)
        {
            throw new AttainException($"Error subscribing to Teams Chat: {jObj["error"]}");
        }

        // This also rejects any non-JObject response and any response without an id, because that
        // id becomes SubscriptionId.
        if (subscription is not JObject sub || sub["id"] is null)
        {
            throw new AttainException("Error subscribing to Teams Chat: Invalid response format");
        }

        // Delete existing subscriptions for this chat
        var oldSubscriptions = await Db.Set<MSGTeamsChatSubscription>().Where(x => x.TeamsChatId == teamsChatId).ToListAsync();

        if (oldSubscriptions?.Count > 0)
        {
            Db.RemoveRange(oldSubscriptions);
        }

        var subscriptionEntity = new MSGTeamsChatSubscription
        {
            SubscriptionId = sub.Value<string>("id"),
            TeamsChatId = teamsChatId,
            ClientState = sub.Value<string>("clientState") ?? string.Empty,
            ExpireDate = sub.Value<DateTime?>("expirationDateTime") ?? DateTime.UtcNow.AddHours(timespanHours),
            Expired = false,
            Data = JsonConvert.SerializeObject(subscription)
        };

        Db.Add(subscriptionEntity);

        await Db.SaveChangesAsync();
    }

    /// <summary>
    /// Retrieves the user photo from Graph API.
    /// </summary>
    /// <param name="userId">The user ID.</param>
    /// <param name="size">Optional size parameter (128, 240, 360, 432, 504, 648).</param>
    /// <returns>The photo as byte array, or null if not found.</returns>
    [LogBefore("retrieve user photo from Graph API for user id: #'{userId}'")]
    public Task<byte[]> GetUserPhotoAsync(string userId, string size = null)
    {
        // Passes straight through to the API helper, forwarding size unchanged, including null.
        return _teamsChatApiHelper.GetUserPhotoAsync(userId, size);
    }
}
