/*
 * Exposes Teams chat operations over HTTP and a WebSocket, handing chat, message, photo and
 * participant work to ITeamsChatService and pushing live updates through ITeamsChatSocketManager.
 * Messages created through CreateMessage and messages synced from Graph change notifications are
 * both broadcast to the sockets joined under the matching Graph chat id. A client opens the Chat
 * socket, sends a join message naming a chat id, and then receives that chat's broadcasts until it
 * disconnects and its registration is removed. MulticastChat pushes an arbitrary payload to a
 * chat's sockets, tagged with its source and fronts.
 */
using System.Net.WebSockets;
using System.Text;
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.Messaging.Core;
using Attain.Module.Messaging.Core.Services;
using Attain.Module.Messaging.Storage;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Messaging.Web;

/// <summary>
/// Every action requires an authenticated caller except ChatEvents and Chat, which carry
/// AllowAnonymous.
/// </summary>
[ApiController]
[ApiVersion("7")]
[Route("api/messaging/v{version:apiVersion}/[controller]")]
[Authorize]
public class TeamsController(
    ITeamsChatService teamsChatService,
    ITeamsChatSocketManager socketManager,
    CoreModuleDependencies coreDependencies) : AttainModuleController(coreDependencies)
{


    private readonly ITeamsChatService _teamsChatService = teamsChatService;
    private readonly ITeamsChatSocketManager _socketManager = socketManager;

    [HttpGet("DefaultChat/{id}")]
    [LogException("get default chat for achievement id='{id}'")]
    public Task<TeamsChatModel> DefaultChat(int id)
    {
        return _teamsChatService.GetDefaultChatAsync(id);
    }

    [HttpPost("CreateChat")]
    [LogException("create new teams chat")]
    public Task<NoteWithChatModel> CreateChat(TeamsChatModel chat)
    {
        return _teamsChatService.CreateChatAsync(chat);
    }

    [HttpGet("GetChat")]
    [LogException("get teams chat '{chatId}'")]
    public Task<TeamsChatModel> GetChat(string chatId)
    {
        return _teamsChatService.GetChatAsync(chatId);
    }

    [HttpPost("CreateMessage")]
    [LogException("create new teams chat message")]
    public async Task<TeamsChatMessageModel> CreateMessage(TeamsChatMessageModel message)
    {
        // The created model carries only the local integer TeamsChatId, so the Graph chat id
        // string is read from MSGTeamsChat to address the sockets joined under that id.
        var created = await _teamsChatService.CreateMessageAsync(message);
        // The DbContext comes from the request's scoped services. If no row matches, chatId is
        // null and is passed on unchanged.
        var chatId = await HttpContext.RequestServices.GetRequiredService<MessagingDbContext>().Set<MSGTeamsChat>().Where(c => c.Id == created.TeamsChatId).Select(c => c.ChatId).FirstOrDefaultAsync();
        await _socketManager.SendToChatWithSyncAsync(chatId, created);
        return created;
    }

    [HttpGet("Photo")]
    [LogException("get participant photo for user '{id}'")]
    public async Task<IActionResult> Photo(string id, string ix = null)
    {
        var bytes = await _teamsChatService.GetUserPhotoAsync(id, ix);
        // A null or empty byte array from the service becomes a 404. Any other result is sent as
        // image/jpeg.
        if (bytes == null || bytes.Length == 0)
        {
            return NotFound();
        }
        Response.Headers.CacheControl = "public, max-age=86400"; // Cache for 1 day
        return File(bytes, "image/jpeg");
    }

    /// <summary>
    /// The request bodies default their strings to empty, so a field missing from the JSON reaches
    /// the service as an empty string rather than null.
    /// </summary>
    public class RestoreParticipantRequest
    {
        public string UserId { get; set; } = string.Empty;
        public string ChatId { get; set; } = string.Empty;
    }

    public class RestoreParticipantsRequest
    {
        public string ChatId { get; set; } = string.Empty;
    }

    [HttpPost("RestoreParticipant")]
    [LogException("restore participant")]
    public Task<TeamsChatParticipantModel> RestoreParticipant([FromBody] RestoreParticipantRequest request)
    {
        return _teamsChatService.RestoreParticipantAsync(request.UserId, request.ChatId);
    }

    [HttpPost("RestoreParticipants")]
    [LogException("restore all participants")]
    public Task<List<TeamsChatParticipantModel>> RestoreParticipants([FromBody] RestoreParticipantsRequest request)
    {
        return _teamsChatService.RestoreParticipantsAsync(request.ChatId);
    }

    #region Graph Webhook Endpoints

    /// <summary>
    /// Handles Microsoft Graph change notifications.
    /// 
    /// Flow:
    /// 1. Microsoft Graph sends POST request with "validationToken" in query string when subscription is being validated (initial setup)
    /// 2. After validation, Graph sends POST requests with change notification payloads in the request body
    /// 
    /// Validation Phase:
    /// - Query string will contain "validationToken" parameter from Microsoft Graph
    /// - We must return this exact token value as plain text within 10 seconds with status 200
    /// - This proves we own the notification URL
    /// 
    /// Notification Phase:
    /// - POST body contains JSON with one or more change notifications
    /// - Each notification contains information about a change to a resource
    /// - We should process notifications and return 200 OK to acknowledge receipt
    /// - Failure to return 200 may cause Graph to retry or eventually drop the subscription
    /// 
    /// See: https://docs.microsoft.com/en-us/graph/webhooks
    /// </summary>
    [HttpPost("ChatEvents")]
    [AllowAnonymous]
    [LogException("process teams chat events")]
    public async Task<IActionResult> ChatEvents([FromBody] JObject? payload, string? validationToken = null)
    {
        // A non-empty validationToken takes precedence over any body, so validation requests are
        // answered without reading the payload.
        if (!string.IsNullOrEmpty(validationToken))
        {
            // validation handshake: return raw string (not JSON)
            return Content(validationToken, "text/plain");
        }

        if (payload != null)
        {
            // process the notification
            var syncedMessages = await _teamsChatService.ProcessSubscriptionDataAsync(payload);

            // Each entry pairs a chat id key with a synced message, and the entries are broadcast
            // one at a time to the sockets joined to that chat.
            foreach (var kvp in syncedMessages)
                await _socketManager.SendToChatWithSyncAsync(kvp.Key, kvp.Value);
        }

        // The same acknowledgement body is returned whether or not a payload was present.
        return Ok(new { Status = "OK", Version = "8.0" });
    }
    #endregion

    [HttpGet("Chat")]
    [AllowAnonymous]
    [LogException("create web socket for real-time chat")]
    public async Task<IActionResult> Chat()
    {
        // Only WebSocket upgrade requests are served. A plain GET gets 204 No Content.
        if (HttpContext.WebSockets.IsWebSocketRequest)
        {
            var webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync();
            // The socket is registered before the try block, so both the normal exit and the catch
            // remove the same socket id.
            var socketId = _socketManager.Register(webSocket);
            // The 4 KB buffer receives one frame at a time. Fragments are appended to
            // messageBuilder until EndOfMessage, so longer messages are handled whole.
            byte[] buffer = new byte[1024 * 4];
            var messageBuilder = new StringBuilder();
            try
            {
                var result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), HttpContext.RequestAborted);

                // The loop runs until the client sends a close frame or the request is aborted.
                while (!result.CloseStatus.HasValue &&
                       !HttpContext.RequestAborted.IsCancellationRequested)
                {
                    messageBuilder.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));

                    if (result.EndOfMessage)
                    {
                        var rawMessage = messageBuilder.ToString();
                        messageBuilder.Clear();

                        try
                        {
                            var msg = JObject.Parse(rawMessage);
                            var messageType = (string?)msg["messageType"];

                            // Only join messages are acted on. The parsed message is echoed back
                            // with socketId added, so the client learns its id. Other message
                            // types are parsed and ignored.
                            if (messageType == "join")
                            {
                                var chatId = (string?)msg["chatId"] ?? string.Empty;
                                _socketManager.JoinChat(socketId, chatId);
                                msg["socketId"] = socketId;
                                await SendAsync(webSocket, msg);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A message that fails to parse or handle is answered with an error
                            // object, and the loop keeps reading.
                            await SendAsync(webSocket, new { Error = ex.Message });
                        }
                    }

                    result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), HttpContext.RequestAborted);
                }

                // Cleanup and graceful disconnect
                _socketManager.Remove(socketId);

                // The close handshake completes only while the socket is still open or has just
                // received the client's close, and it echoes the client's status and description.
                if (webSocket.State == WebSocketState.Open || webSocket.State == WebSocketState.CloseReceived)
                {
                    await webSocket.CloseAsync(
                        result.CloseStatus.Value,
                        result.CloseStatusDescription,
                        HttpContext.RequestAborted);
                }
            }
            catch (Exception)
            {
                // Any failure during the session still removes the registration, so broadcasts
                // stop targeting this socket.
                _socketManager.Remove(socketId);
            }

            // EmptyResult is returned because the WebSocket has already taken over the response.
            return new EmptyResult();
        }

        return NoContent();
    }

    [HttpPost("multicastchat")]
    [LogException("handle multicast chat message")]
    public async Task<IActionResult> MulticastChat([FromBody] JObject payload)
    {
        try
        {
            // source and fronts are optional and copied unchanged into the metadata.
            var source = payload?["source"];

            var fronts = payload?["fronts"];
            // The as cast leaves data null unless the data field is a JSON object, so metadata is
            // attached only to objects.
            var data = payload?["data"] as JObject;
            if (data != null)
            {
                // set meta data into data instance delivered to client
                data["@attain.meta"] = JToken.FromObject(new
                {
                    source,
                    fronts,
                });
            }
            // Without a chatId the payload is addressed to the chat id string "undefined".
            var chatId = (string?)payload?["chatId"] ?? "undefined";
            // model refers to the same token as data, so the metadata added above is part of what
            // is sent. A data value that is not an object is sent without it.
            var model = payload?["data"];

            // A missing data field still produces a broadcast, carrying an error object instead.
            if (model == null)
            {
                model = new JObject();
                model["error"] = "No data in the payload.";
            }
            await _socketManager.SendToChatAsync(chatId, model);
            // The response echoes the data object with its metadata, or the string "missing" when
            // data was absent or not an object.
            return Ok(new 
            { 
                Status = "OK", chatId,
                Attain = (object?)data ?? "missing",
                Published = true,
                Version = "8.0" 
            });
        }
        catch (Exception ex)
        {
            // Any exception is turned into a 400 with its message in the body.
            return BadRequest($"Error processing multicast message: {ex.Message}");
        }
    }

    private static Task SendAsync(WebSocket socket, object payload)
    {
        // TypeNameHandling.All makes Json.NET add a $type property naming the .NET type of
        // serialized objects, such as the anonymous error object.
        var jsonPayload = JsonConvert.SerializeObject(payload, new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All
        });

        // Each payload goes out as one complete UTF-8 text frame.
        var buffer = Encoding.UTF8.GetBytes(jsonPayload);
        return socket.SendAsync(
            new ArraySegment<byte>(buffer),
            WebSocketMessageType.Text,
            endOfMessage: true,
            CancellationToken.None);
    }
}
