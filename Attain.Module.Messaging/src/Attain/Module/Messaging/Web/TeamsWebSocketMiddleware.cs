/*
 * Serves the Teams chat WebSocket at the /ws/messaging/teams path as middleware and passes every
 * other request down the pipeline unchanged. A connection is registered with the socket manager,
 * then frames are read until the client closes. A join message subscribes the socket to a chat and
 * is echoed back with its socketId. A message-type message is converted to a chat message model,
 * linked to the local chat row, stored through the chat service and broadcast to the chat. The
 * extension method enables ASP.NET Core WebSockets before adding this middleware, which is needed
 * for the upgrade to be detected.
 */
using System.Net.WebSockets;
using System.Text;
using Attain.Api.Configuration;
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Core;
using Attain.Module.Messaging.Core.Services;
using Attain.Module.Messaging.Storage;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Messaging.Web;

public class TeamsWebSocketMiddleware(RequestDelegate next)
{
    private readonly RequestDelegate _next = next;
    public async Task Invoke(HttpContext context, ITeamsChatSocketManager socketManager, ITeamsChatService chatService)
    {
        if (!context.WebSockets.IsWebSocketRequest || !context.Request.Path.StartsWithSegments("/ws/messaging/teams"))
        {
            await _next(context);
            return;
        }

        var socket = await context.WebSockets.AcceptWebSocketAsync();
        var socketId = socketManager.Register(socket);
        try
        {

            // The 2 MB buffer (1024 * 2048 = 2,097,152 bytes) holds each received frame. Fragments
            // still accumulate in messageBuilder until EndOfMessage.
            var buffer = new byte[1024 * 2048];
            var messageBuilder = new StringBuilder();
            // Receives use CancellationToken.None, so the loop ends only on a close frame or an
            // exception, not when the request is aborted.
            var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);

            while (!result.CloseStatus.HasValue)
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

                        if (messageType == "join")
                        {
                            var chatId = (string?)msg["chatId"] ?? string.Empty;
                            socketManager.JoinChat(socketId, chatId);
                            msg["socketId"] = socketId;
                            await SendAsync(socket, msg);
                        }
                        else if (messageType == "message")
                        {
                            var chatId = (string?)msg["chatId"] ?? string.Empty;
                            var chatModel = E2MConverter.ChatToModel(msg);
                            // The Graph chat id is resolved to the local MSGTeamsChat Id. With no
                            // matching row, FirstOrDefaultAsync yields 0.
                            chatModel.TeamsChatId = await context.RequestServices.GetRequiredService<MessagingDbContext>().Set<MSGTeamsChat>().Where(c => c.ChatId == chatId).Select(c => c.Id).FirstOrDefaultAsync();
                            await chatService.CreateMessageAsync(chatModel);
                            // The broadcast sends chatModel as built here, not a value returned by
                            // CreateMessageAsync.
                            await socketManager.SendToChatWithSyncAsync(chatId, chatModel);
                        }
                    }
                    catch (Exception ex)
                    {
                        await SendAsync(socket, new { Error = ex.Message });
                    }

                }

                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
            }

            await socket.CloseAsync(result.CloseStatus.Value, result.CloseStatusDescription, CancellationToken.None);
        }
        finally
        {
            // Removal and disposal run in finally, so the socket leaves the manager even when a
            // receive or send throws.
            socketManager.Remove(socketId);
            socket?.Dispose();
        }
    }

    private static Task SendAsync(WebSocket socket, object payload)
    {
        var jsonPayload = JsonConvert.SerializeObject(payload, new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All
        });

        var buffer = Encoding.UTF8.GetBytes(jsonPayload);
        return socket.SendAsync(
            new ArraySegment<byte>(buffer),
            WebSocketMessageType.Text,
            endOfMessage: true,
            CancellationToken.None);
    }
}

public static class TeamsWebSocketExtensions
{
    public static IApplicationBuilder UseTeamsChatWebSockets(this IApplicationBuilder app)
    {
        // KeepAliveInterval sends a ping every 30 seconds to keep idle connections alive.
        var options = new WebSocketOptions
        {
            KeepAliveInterval = TimeSpan.FromSeconds(30),
            ReceiveBufferSize = 1024 * 4
        };

        // UseWebSockets must come before the middleware so that context.WebSockets can recognise
        // and accept upgrade requests.
        app.UseWebSockets(options);
        return app.UseMiddleware<TeamsWebSocketMiddleware>();
    }
}
