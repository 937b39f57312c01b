/*
 * Creates, drafts and loads Teams chats tied to an achievement, with
 * ValidateAchievementAndPermissions checking achievement access in each method. CreateChatAsync
 * fills in default participants and a trimmed title, asks _teamsChatApiHelper to create the chat,
 * and then saves the chat row, its participants, a CORNote and the link rows across three
 * SaveChangesAsync calls before subscribing. GetDefaultChatAsync returns an unsaved draft numbered
 * after the achievement's existing chats. GetChatAsync loads a stored chat by external id and,
 * when its subscription check fails, resubscribes and synchronizes it first.
 */
using Attain.Contract.Models;
using Attain.Contract.Models.AccountSetting;
using Attain.Contract.Models.Messaging;
using Attain.Contract.Models.System;
using Attain.Contract.Models.System.TypMirror;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Module.Messaging.Converters.E2M;
using Attain.Storage.Entities;
using Attain.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Attain.Module.Messaging.Converters.M2E;
using Attain.Storage.Utility;
using Attain.Module.Messaging.Storage.Entities;

namespace Attain.Module.Messaging.Core.Utility;

[ServiceExport(typeof(ITeamsChatUtilityService), typeof(IMessagingCoreUtilityService))]
[ServiceFilter]
public partial class TeamsChatUtilityService(MessagingCoreDependencies coreDependencies,
                                     TeamsChatApiHelper api,
                                     ISecurityUtilityService securityUtilityService,
                                     INotificationsUtilityService notificationsUtilityService,
                                     Lazy<TeamsChatMessageProcessor> lazyProcessor) : MessagingCoreUtilityService(coreDependencies),
                                                                                     ITeamsChatUtilityService
{
    private TeamsChatMessageProcessor MessageProcessor => lazyProcessor.Value;
    private readonly TeamsChatApiHelper _teamsChatApiHelper = api;
    private readonly ISecurityUtilityService _securityUtilityService = securityUtilityService;
    private readonly INotificationsUtilityService _notificationsUtilityService = notificationsUtilityService;

    [LogBefore("create a new Teams chat for achievement id: #'{teamsChat.AchievementId}'")]
    public async Task<NoteWithChatModel> CreateChatAsync(TeamsChatModel teamsChat)
    {
        // Validate achievement access and permissions
        ValidateAchievementAndPermissions(teamsChat.AchievementId);            

        // Ensure participants exist
        teamsChat.Participants ??= [];

        // A null or empty list is replaced with the default set; a non-empty list is used as
        // given.
        if (teamsChat.Participants.Count == 0)
        {
            // No participants given, build the default ones
            teamsChat.Participants = await BuildDefaultParticipantsAsync(teamsChat.AchievementId);
        }

        // Ensure title is no longer than 240 characters            
        var trimmedTitle = teamsChat.Title?.Trim() ?? string.Empty;
        // A null title becomes empty; a trimmed title of 300 characters keeps its first 240.
        teamsChat.Title = trimmedTitle.Length > 240 ? trimmedTitle[..240] : trimmedTitle;

        // Create the Teams chat
        var chatResult = await _teamsChatApiHelper.CreateTeamsChatAsync(teamsChat);            

        // Extract chat data            
        if (chatResult is JObject chatData && chatData["id"] != null)
        {
            teamsChat.ChatId = chatData.Value<string>("id");
            // The topic returned by the service wins; a null topic keeps the local title.
            teamsChat.Title = chatData.Value<string>("topic") ?? teamsChat.Title;
            teamsChat.Data = chatData.ToString();                

            // Update participant tenant IDs if available
            var tenantId = chatData.Value<string>("tenantId");
            // A returned tenant id overwrites the TenantId of every participant, including default
            // ones.
            if (!string.IsNullOrEmpty(tenantId))
            {
                foreach (var participant in teamsChat.Participants)
                {
                    participant.TenantId = tenantId;
                }
            }
        }
        else
        {
            throw new InvalidOperationException($"Failed to create Teams chat: {chatResult}");
        }

        // Save to database
        var msgChat = new MSGTeamsChat
        {
            AchId = teamsChat.AchievementId,
            ChatId = teamsChat.ChatId,
            Title = teamsChat.Title,
            Data = teamsChat.Data
        };
        // Saved first so that msgChat.Id exists for the participant and link rows.
        Db.Add(msgChat);
        await Db.SaveChangesAsync();            
        teamsChat.Id = msgChat.Id;

        // Save participants             
        if (teamsChat.Participants.Any())
        {
            var participants = teamsChat.Participants.ToEntity(msgChat.Id);
            // These participant rows are only added here; the next SaveChangesAsync persists them
            // together with the note.
            await Db.AddRangeAsync(participants);
        }

        // Note types are those whose subject InternalRef is 'not', fetched through Cache under the
        // note-item-types key with this query as loader.
        var noteTypeItems = Cache.Get<List<TypItemModel>>("note-item-types", () => Db.Set<REFType>()
                                                                                      .Include(t => t.Subject)
                                                                                      .Where(t => t.Subject.InternalRef == "not")
                                                                                      .ToList()
                                                                                      .Select(e => e.ToItemModelLight(Db))
                                                                                      .ToList());
        // Prefers the item with InternalId nct and otherwise takes the first item; an empty list
        // makes First throw.
        var noteChatType = noteTypeItems.FirstOrDefault(t => t.InternalId == "nct")?.Id ?? noteTypeItems.First().Id;
        var account = AccountContext.Current;

        // Save entities
        var corNote = new CORNote
        {
            Title = string.Empty,
            Description = msgChat.Title,
            CreatedBy = account.Id,
            TypeId = noteChatType,
        };

        Db.Add(corNote);
        // This save assigns corNote.Id, which both link rows below need, so they get a third save.
        await Db.SaveChangesAsync();

        Db.Add(new CORAchToNote { AchId = teamsChat.AchievementId, NoteId = corNote.Id });
        Db.Add(new CORNoteToTeamsChat { NoteId = corNote.Id, TeamsChatId = msgChat.Id });
        await Db.SaveChangesAsync();

        var teamsChatModel = await msgChat.ToModelAsync(Db);
        var result = corNote.ToModel(teamsChatModel, Db);
        SubscribeToChatAsync(teamsChatModel.Id, teamsChatModel.ChatId);
        return result;
    }

    [LogBefore("generate a default Teams chat for achievement id: #' {achId}'")]
    public async Task<TeamsChatModel> GetDefaultChatAsync(int achId)
    {
        ValidateAchievementAndPermissions(achId);

        var result = new TeamsChatModel { AchievementId = achId };
        // Numbering counts the existing chats: for achId 7 with two stored chats, ChatId is 3 and
        // the title reads Achievement 7 Chat 3. Nothing is saved, and ChatId here is this number,
        // not a service id.
        var chatId = 1;
        var chats = await Db.Set<MSGTeamsChat>().Where(x => x.AchId == achId).ToListAsync();
        if (chats?.Count > 0)
        {
            chatId = chats.Count + 1;
        }

        result.ChatId = $"{chatId}";
        result.Title = $"Achievement {achId} Chat {chatId}";
        result.Participants = await BuildDefaultParticipantsAsync(achId);
        result.Messages = [];
        return result;
    }

    [LogBefore("retrieve Teams chat with external id: #'{chatId}'")]
    public async Task<TeamsChatModel?> GetChatAsync(string chatId)
    {
        // Loaded before the access check because the check needs AchId; an unknown chatId returns
        // null with no check.
        var entity = await Db.Set<MSGTeamsChat>()
                             .FirstOrDefaultAsync(c => c.ChatId == chatId);
        if (entity == null)
        {
            return null;
        }

        ValidateAchievementAndPermissions(entity.AchId);

        // When the subscription check fails, the chat is resubscribed and synchronized before the
        // model is built.
        if (!await CheckSubscriptionInternalAsync(entity.Id, descriptive: true))
        {
            SubscribeToChatAsync(entity.Id, entity.ChatId);
            await SynchronizeAsync(entity.ChatId);
        }

        return await entity.ToModelAsync(Db);
    }
}
