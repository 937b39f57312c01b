using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.Messaging.Core.Services;

/// <summary>
/// The open Teams chat web sockets of this server (one instance for the application): each socket
/// gets an id when registered and joins the chats whose messages it receives. Payloads are sent as
/// JSON text, one send at a time per socket.
/// </summary>
[Export(typeof(ITeamsChatSocketManager), DependencyScope.Singleton)]
public class TeamsChatSocketManager : ITeamsChatSocketManager
{
    private readonly ConcurrentDictionary<string, WebSocket> _sockets = new();
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _sendLocks = new();
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> _chats = new();

    public WebSocket Get(string id)
    {
        return id != null && _sockets.TryGetValue(id, out var socket) ? socket : null;
    }

    /// <summary>
    /// Every registered socket, or with <paramref name="chatId"/> the sockets that joined that chat.
    /// </summary>
    public IReadOnlyCollection<WebSocket> All(string chatId = null)
    {
        if (chatId == null)
            return _sockets.Values.ToList();

        return SocketIds(chatId).Select(Get).Where(s => s != null).ToList();
    }

    public string Register(WebSocket socket)
    {
        var id = Guid.NewGuid().ToString("N");
        _sockets[id] = socket;
        _sendLocks[id] = new SemaphoreSlim(1, 1);
        return id;
    }

    public void JoinChat(string socketId, string chatId)
    {
        if (socketId == null || chatId == null || !_sockets.ContainsKey(socketId))
            return;

        _chats.GetOrAdd(chatId, _ => new ConcurrentDictionary<string, byte>())[socketId] = 0;
    }

    /// <summary>
    /// Sends the payload to every open socket that joined the chat, but the one with the id
    /// <paramref name="except"/>. A socket whose send fails is removed.
    /// </summary>
    public async Task SendToChatAsync(string chatId, object payload, string except = null, CancellationToken ct = default)
    {
        var json = JsonConvert.SerializeObject(payload, new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All
        });
        var buffer = Encoding.UTF8.GetBytes(json);

        var sends = SocketIds(chatId)
            .Where(id => id != except)
            .Select(id => SendAsync(id, buffer, ct));
        await Task.WhenAll(sends);
    }

    /// <summary>
    /// Like <see cref="SendToChatAsync"/>, after the sockets that are no longer open have been
    /// dropped, so that the chats only hold live sockets.
    /// </summary>
    public async Task SendToChatWithSyncAsync(string chatId, object payload, string except = null, CancellationToken ct = default)
    {
        Cleanup();
        await SendToChatAsync(chatId, payload, except, ct);
    }

    public void Remove(string socketId)
    {
        if (socketId == null)
            return;

        _sockets.TryRemove(socketId, out _);
        _sendLocks.TryRemove(socketId, out _);

        foreach (var chat in _chats)
        {
            chat.Value.TryRemove(socketId, out _);
            if (chat.Value.IsEmpty)
                _chats.TryRemove(chat.Key, out _);
        }
    }

    /// <summary>
    /// Drops the sockets that are no longer open.
    /// </summary>
    public void Cleanup()
    {
        foreach (var socket in _sockets.Where(s => s.Value.State != WebSocketState.Open).ToList())
            Remove(socket.Key);
    }

    private IEnumerable<string> SocketIds(string chatId)
    {
        return chatId != null && _chats.TryGetValue(chatId, out var socketIds) ? socketIds.Keys.ToList() : Enumerable.Empty<string>();
    }

    private async Task SendAsync(string socketId, byte[] buffer, CancellationToken ct)
    {
        var socket = Get(socketId);
        if (socket == null || socket.State != WebSocketState.Open || !_sendLocks.TryGetValue(socketId, out var sendLock))
            return;

        try
        {
            await sendLock.WaitAsync(ct);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Text, endOfMessage: true, ct);
            }
            finally
            {
                sendLock.Release();
            }
        }
        catch (Exception e) when (e is WebSocketException or ObjectDisposedException)
        {
            Remove(socketId);
        }
    }
}
