/*
 * Declares a WebSocket registry: Register returns a string id for a socket, JoinChat links that id
 * to a chat, and the send methods target a chat's sockets, optionally passing one id as except.
 */
using System.Net.WebSockets;

namespace Attain.Module.Messaging.Core.Services;

public interface ITeamsChatSocketManager
{
  WebSocket Get(string id);
  IReadOnlyCollection<WebSocket> All(string chatId = null);
  string Register(WebSocket socket);
  void JoinChat(string socketId, string chatId);
  Task SendToChatAsync(string chatId, object payload, string except = null, CancellationToken ct = default);
  Task SendToChatWithSyncAsync(string chatId, object payload, string except = null, CancellationToken ct = default);
  void Remove(string socketId);
  void Cleanup();
}
