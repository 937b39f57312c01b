/*
 * Creates, proposes and reads team chats tied to an achievement record. Each public method first
 * validates access to the achievement. CreateChatAsync sends the chat to the provider and stores
 * the returned chat with its participants. It then adds a note of the chat type and links that
 * note to both the achievement and the chat, and subscribes to updates. GetChatAsync looks up a
 * stored chat by its external id and, when the subscription check fails, subscribes again and
 * synchronizes messages before mapping the entity to a model.
 */
using Attain.Contract.Models;
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Core.Utility;
using Attain.Module.Messaging.Converters.E2M;
using Attain.Module.Messaging.Converters.M2E;
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Module.Messaging.Core.Utility;

/// <summary>
/// Service responsible for Teams‐chat orchestration.  
/// Serves as the single entry-point used by <see cref="TeamsChatController"/>.
/// All heavy-weight Graph calls are delegated to
/// <see cref="TeamsChatApiHelper"/> and the low-level HTTP
/// utilities, while this layer handles:
/// <list type="bullet">
/// <item>persistence of chat / message state;</item>
/// <item>access-control checks;</item>
/// <item>mapping DB entities to transport models.</item>
/// </list>
/// </summary>
[ServiceExport(typeof(ITeamsChatUtilityService), typeof(IMessagingCoreUtilityService))]
[ServiceFilter]
public partial class TeamsChatUtilityService
   : MessagingCoreUtilityService, ITeamsChatUtilityService
{
    private readonly TeamsChatApiHelper _teamsChatApiHelper;
    private readonly ISecurityUtilityService _securityUtilityService;
    private readonly INotificationsUtilityService _notificationsUtilityService;
    private readonly Lazy<TeamsChatMessageProcessor> _lazyProcessor;

    private TeamsChatMessageProcessor MessageProcessor => _lazyProcessor.Value;

    public TeamsChatUtilityService(
        MessagingCoreDependencies coreDependencies,
        TeamsChatApiHelper api,
        ISecurityUtilityService securityUtilityService,
        INotificationsUtilityService notificationsUtilityService,
        Lazy<TeamsChatMessageProcessor> lazyProcessor)
        : base(coreDependencies)
    {
        _teamsChatApiHelper = api;
        _securityUtilityService = securityUtilityService;
        _notificationsUtilityService = notificationsUtilityService;
        _lazyProcessor = lazyProcessor;
    }

    #region CRUD

    /// <inheritdoc/>
    [LogBefore("create a new Teams chat for achievement id: #'{teamsChat.AchievementId}'")]
    public async Task<NoteWithChatModel> CreateChatAsync(TeamsChatModel teamsChat)
    {
        // The access check runs before the provider call or any database write.
        ValidateAchievementAndPermissions(teamsChat.AchievementId);

        // A null participant list becomes an empty one, so the Count check below cannot fail on
        // null.
        teamsChat.Participants ??= new List<TeamsChatParticipantModel>();

        // Add the default participant only if the caller passed an empty list.
        // This lets callers provide their own custom participant list.
        if (teamsChat.Participants.Count == 0)
            teamsChat.Participants = await BuildDefaultParticipantsAsync(teamsChat.AchievementId);

        string chatTitle = teamsChat.Title?.Trim() ?? string.Empty;
        // The title is trimmed and capped at 240 characters, so a 300-character title keeps its
        // first 240 and a null title becomes empty.
        teamsChat.Title = (chatTitle.Length > 240) ? chatTitle.Substring(0, 240) : chatTitle;
        var result = await _teamsChatApiHelper.CreateTeamsChatAsync(teamsChat);

        // Only a JSON object that carries an id counts as success; any other response throws with
        // the response text before anything is stored.
        if (result is JObject obj && obj["id"] != null)
        {
            teamsChat.ChatId = obj.Value<string>("id");
            // The topic returned by the provider takes precedence, and the local title is kept
            // only when the response has no topic.
            teamsChat.Title = obj.Value<string>("topic") ?? teamsChat.Title;

            // record the server payload for audit / debugging
            teamsChat.Data = obj.ToString();

            string tenantId = obj.Value<string>("tenantId");
            if (!string.IsNullOrEmpty(tenantId))
            {
                // The tenant id is copied onto the participants before they are converted to
                // entities, so the stored rows carry it.
                foreach (var participant in teamsChat.Participants)
                    participant.TenantId = tenantId;
            }
        }
        else
        {
            throw new InvalidOperationException($"Failed to create Teams chat: {result}");
        }

        var msgChat = new MSGTeamsChat
        {
            AchId = teamsChat.AchievementId,
            ChatId = teamsChat.ChatId,
            Title = teamsChat.Title,
            Data = teamsChat.Data
        };
        Db.Add(msgChat);
        // This save assigns msgChat.Id, which the participant rows use as their foreign key and
        // which the model takes as its internal id.
        await Db.SaveChangesAsync();
        teamsChat.Id = msgChat.Id; //Ensure orchestration of the internal id flows through to the model

        // Handle participants in bulk
        if (teamsChat.Participants.Any())
        {
            var dbParticipants = teamsChat.Participants.ToEntity(msgChat.Id);
            // The participant rows are only tracked here and are written by the next
            // SaveChangesAsync.
            await Db.AddRangeAsync(dbParticipants);
        }


        // The note item types are read from the database only when the cache has no entry under
        // this key, and later calls reuse the cached list.
        var items = Cache.Get("note-item-types", () =>
        {
            return Db.Set<REFType>()
                .Include(t => t.Subject)
                .Where(t => t.Subject.InternalRef == "not")
                .ToList()
                .Select(e => e.ToItemModelLight(Db))
                .ToList();
        });
        // The "nct" type is preferred and the first listed type is the fallback, so an empty list
        // makes First throw.
        var typId = items.FirstOrDefault(t => t.InternalId == "nct")?.Id ?? items.First().Id;

        var currentUser = AccountContext.Current;
        var corNote = new CORNote
        {
            Title = string.Empty,
            Description = msgChat.Title,
            CreatedBy = currentUser.Id,
            TypeId = typId,
        };
        Db.Add(corNote);
        // This save assigns corNote.Id, which both link rows below need.
        await Db.SaveChangesAsync();

        Db.Add(new CORAchToNote()
        {
            AchId = teamsChat.AchievementId,
            NoteId = corNote.Id
        });

        Db.Add(new CORNoteToTeamsChat()
        {
            NoteId = corNote.Id,
            TeamsChatId = msgChat.Id
        });
        // One save writes both link rows together.
        await Db.SaveChangesAsync();

        var teamsChatModel = await msgChat.ToModelAsync(Db);
        NoteWithChatModel result2 = corNote.ToModel(teamsChatModel, Db);

        // The subscription starts only after every row is saved, using the ids from the mapped
        // model.
        SubscribeToChatAsync(teamsChatModel.Id, teamsChatModel.ChatId); // Subscribe to the chat

        return result2;
    }


    /// <inheritdoc/>
    [LogBefore("generate a default Teams chat for achievement id: #' {achId}'")]
    public async Task<TeamsChatModel> GetDefaultChatAsync(int achId)
    {
        ValidateAchievementAndPermissions(achId);

        var defaultChat = new TeamsChatModel { AchievementId = achId };

        // The proposed id is a local sequence number and not a provider id: with two stored chats
        // for achievement 42 it is "3", with the title "Achievement 42 Chat 3".
        int chatId = 1;
        List<MSGTeamsChat> items = await Db.Set<MSGTeamsChat>().Where(x => x.AchId == achId).ToListAsync();
        if (items?.Count > 0)
        {
            chatId = items.Count + 1;
        }
        defaultChat.ChatId = $"{chatId}";
        defaultChat.Title = $"Achievement {achId} Chat {chatId}";

        defaultChat.Participants = await BuildDefaultParticipantsAsync(achId);

        defaultChat.Messages = new List<TeamsChatMessageModel>();
        // Nothing is stored or sent to the provider, and the proposal starts with no messages.
        return defaultChat;
    }

    /// <inheritdoc/>
    [LogBefore("retrieve Teams chat with external id: #'{chatId}'")]
    public async Task<TeamsChatModel> GetChatAsync(string chatId)
    {
        // An unknown external id returns null before any access check is made.
        var entity = await Db.Set<MSGTeamsChat>().FirstOrDefaultAsync(c => c.ChatId == chatId);
        if (entity == null)
        {
            return null;
        }

        ValidateAchievementAndPermissions(entity.AchId);

        // When the subscription check fails, the chat is subscribed again and its messages are
        // synchronized before the entity is mapped.
        if (!await CheckSubscriptionInternalAsync(entity.Id, true))
        {
            SubscribeToChatAsync(entity.Id, entity.ChatId); // Subscribe to the chat
            await SynchronizeAsync(entity.ChatId); // Fetch latest messages
        }

        var chat = await entity.ToModelAsync(Db);
        return chat;
    }
    #endregion

}
