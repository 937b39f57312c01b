/*
 * Exposes the Teams chat operations as a core service, exported under ITeamsChatService and
 * ICoreService with the Scoped dependency scope. Each method carries a LogBefore message template
 * and then awaits the matching method of ITeamsChatUtilityService with the same arguments,
 * returning its result unchanged. The class keeps no state besides that utility service, so
 * results, call order and handling of null or unknown ids all come from the utility service.
 */
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Messaging.Core.Utility;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Messaging.Core.Services;

/// <summary>
/// Callers resolve this class through either exported interface.
/// </summary>
[ServiceExport(typeof(ITeamsChatService), typeof(ICoreService), DependencyScope.Scoped)]
[ServiceFilter]
public class TeamsChatService : MessagingCoreService, ITeamsChatService
{
    private readonly ITeamsChatUtilityService _teamsChatUtilityService;

    public TeamsChatService(MessagingCoreDependencies dependencies, ITeamsChatUtilityService teamsChatUtilityService)
        : base(dependencies)
    {
        _teamsChatUtilityService = teamsChatUtilityService;
    }

    /// <summary>
    /// The placeholders in each template match the method's parameter names and their members, such
    /// as teamsChat.AchievementId, so renaming a parameter means changing its template too.
    /// </summary>
    [LogBefore("create a Teams chat for achievement id: #'{teamsChat.AchievementId}'")]
    public async Task<NoteWithChatModel> CreateChatAsync(TeamsChatModel teamsChat) =>
        await _teamsChatUtilityService.CreateChatAsync(teamsChat);

    [LogBefore("get the default Teams chat for achievement id: #'{achId}'")]
    public async Task<TeamsChatModel> GetDefaultChatAsync(int achId) =>
        await _teamsChatUtilityService.GetDefaultChatAsync(achId);

    [LogBefore("get the Teams chat '{chatId}'")]
    public async Task<TeamsChatModel> GetChatAsync(string chatId) =>
        await _teamsChatUtilityService.GetChatAsync(chatId);

    [LogBefore("create a message in Teams chat #'{message.TeamsChatId}'")]
    public async Task<TeamsChatMessageModel> CreateMessageAsync(TeamsChatMessageModel message) =>
        await _teamsChatUtilityService.CreateMessageAsync(message);

    [LogBefore("synchronize the Teams chat '{chatId}'")]
    public async Task SynchronizeAsync(string chatId) =>
        await _teamsChatUtilityService.SynchronizeAsync(chatId);

    [LogBefore("restore the participants of Teams chat '{chatId}'")]
    public async Task<List<TeamsChatParticipantModel>> RestoreParticipantsAsync(string chatId) =>
        await _teamsChatUtilityService.RestoreParticipantsAsync(chatId);

    [LogBefore("restore participant '{userId}' of Teams chat '{chatId}'")]
    public async Task<TeamsChatParticipantModel> RestoreParticipantAsync(string userId, string chatId) =>
        await _teamsChatUtilityService.RestoreParticipantAsync(userId, chatId);

    /// <summary>
    /// Yields string keys paired with message models, as the utility service builds them from the
    /// raw subscription payload.
    /// </summary>
    [LogBefore("process Teams chat subscription data")]
    public async Task<IEnumerable<KeyValuePair<string, TeamsChatMessageModel>>> ProcessSubscriptionDataAsync(JObject payload) =>
        await _teamsChatUtilityService.ProcessSubscriptionDataAsync(payload);

    /// <summary>
    /// Takes both the stored chat number and the chat id string and passes both on.
    /// </summary>
    [LogBefore("subscribe to Teams chat #'{teamsChatId}' ('{chatId}')")]
    public async Task SubscribeToChatAsync(int teamsChatId, string chatId) =>
        await _teamsChatUtilityService.SubscribeToChatAsync(teamsChatId, chatId);

    [LogBefore("check the subscription of Teams chat #'{id}'")]
    public async Task<bool> CheckSubscriptionAsync(int id) =>
        await _teamsChatUtilityService.CheckSubscriptionAsync(id);

    /// <summary>
    /// A size of null is passed on unchanged.
    /// </summary>
    [LogBefore("get the photo of user '{userId}'")]
    public async Task<byte[]> GetUserPhotoAsync(string userId, string size = null) =>
        await _teamsChatUtilityService.GetUserPhotoAsync(userId, size);
}
