/*
 * Declares the same Teams chat operations as ITeamsChatService, but as a messaging core utility
 * service instead of a core service; both also derive from IServiceWithCache. Its eleven members
 * match that interface's eleven one for one, so a signature change in either has a counterpart to
 * update in the other.
 */
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Messaging.Core.Utility;

public interface ITeamsChatUtilityService : IMessagingCoreUtilityService, IServiceWithCache
{
  Task<NoteWithChatModel> CreateChatAsync(TeamsChatModel teamsChat);
  Task<TeamsChatModel> GetDefaultChatAsync(int achId);
  Task<TeamsChatModel> GetChatAsync(string chatId);
  Task<TeamsChatMessageModel> CreateMessageAsync(TeamsChatMessageModel message);
  Task SynchronizeAsync(string chatId);
  Task<List<TeamsChatParticipantModel>> RestoreParticipantsAsync(string chatId);
  Task<TeamsChatParticipantModel> RestoreParticipantAsync(string userId, string chatId);
  Task<IEnumerable<KeyValuePair<string, TeamsChatMessageModel>>> ProcessSubscriptionDataAsync(JObject payload);
  Task SubscribeToChatAsync(int teamsChatId, string chatId);
  Task<bool> CheckSubscriptionAsync(int id);
  Task<byte[]> GetUserPhotoAsync(string userId, string size = null);
}
