// Stands in for Microsoft Graph v1.0 (under {address}v1.0/), answering only app tokens that the identity route issued.
// It keeps what is posted to it: users (POST users) and their photos (PUT users/{id}/photo/$value); Teams chats with their
// members and messages (POST chats, chats/{id}/members, chats/{id}/messages; a message names its sender in from.user.id);
// subscriptions (POST subscriptions, checked first with the validationToken handshake on the notification URL); and
// SharePoint sites (POST sites with displayName, webUrl and parentId: "root" or a site id; not a Graph route, the way
// to add sites here). A message posted to a chat is sent as a change notification to each subscription on that chat's
// messages. Reads: users/{id}, users?$filter=userPrincipalName eq '..', the photos, chats/{id}[?$expand=members],
// chats/{id}/messages[/{id}] (newest first), subscriptions/{id}, and in $batch: users/{id}, sites/getAllSites
// ($filter of contains(field,'text') joined by "and", $top with @odata.nextLink), sites/root/sites and {site id}/sites.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace Attain.Stubs.MicrosoftIdentity;

public partial class MicrosoftIdentityStandIn
{
    private readonly ConcurrentDictionary<string, JsonObject> _users = new();
    private readonly ConcurrentDictionary<string, (byte[] Bytes, string Type)> _photos = new();
    private readonly ConcurrentDictionary<string, JsonObject> _chats = new();
    private readonly ConcurrentDictionary<string, List<JsonObject>> _members = new();
    private readonly ConcurrentDictionary<string, List<JsonObject>> _messages = new();
    private readonly ConcurrentDictionary<string, JsonObject> _subscriptions = new();
    private readonly List<JsonObject> _sites = new();
    private long _lastMessageId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    private void MapGraph(WebApplication app)
    {
        app.UseWhen(c => c.Request.Path.StartsWithSegments("/v1.0"), graph => graph.Use(async (context, next) =>
        {
            var bearer = context.Request.Headers.Authorization.ToString();
            // Only whether the bearer token was issued by the token route is checked, and an
            // issued token stays accepted while the process runs; Graph also checks the token's
            // signature, audience and expiry, and answers 401 once it has expired.
            if (!bearer.StartsWith("Bearer ") || !_appTokens.TryGetValue(bearer["Bearer ".Length..], out var tenant))
            {
                await GraphError(401, "InvalidAuthenticationToken", "Access token is empty or not issued here.").ExecuteAsync(context);
                return;
            }
            context.Items["tenant"] = tenant;
            await next();
        }));

        var graph = app.MapGroup("/v1.0");
        graph.MapPost("/users", (Delegate)CreateUserAsync);
        graph.MapGet("/users", (Delegate)FindUsers);
        graph.MapGet("/users/{id}", (string id) => Answer(GetUser(id)));
        graph.MapPut("/users/{id}/photo/$value", SetPhotoAsync);
        graph.MapGet("/users/{id}/photo/$value", (string id) => Photo(id));
        // Every size gives the stored photo unchanged, while Graph returns the photo scaled to the
        // size asked for.
        graph.MapGet("/users/{id}/photos/{size}/$value", (string id) => Photo(id));
        graph.MapPost("/chats", (Delegate)CreateChatAsync);
        graph.MapGet("/chats/{id}", GetChat);
        graph.MapPost("/chats/{id}/members", AddMemberAsync);
        graph.MapGet("/chats/{id}/messages", ListMessages);
        graph.MapGet("/chats/{id}/messages/{messageId}", GetMessage);
        graph.MapPost("/chats/{id}/messages", PostMessageAsync);
        graph.MapPost("/subscriptions", (Delegate)SubscribeAsync);
        graph.MapGet("/subscriptions/{id}", (string id) => _subscriptions.TryGetValue(id, out var s)
            ? Results.Json(s) : GraphError(404, "ResourceNotFound", $"The object was not found: {id}"));
        graph.MapPost("/sites", (Delegate)CreateSiteAsync);
        graph.MapPost("/$batch", (Delegate)BatchAsync);
    }

    private static IResult GraphError(int status, string code, string message) =>
        Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, statusCode: status);

    private static IResult Answer((int Status, JsonNode Body) answer) => Results.Json(answer.Body, statusCode: answer.Status);

    private static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

    private static async Task<JsonObject> BodyAsync(HttpRequest request) => await JsonNode.ParseAsync(request.Body) as JsonObject ?? new JsonObject();

    private (int, JsonNode) GetUser(string idOrName)
    {
        var user = _users.Values.FirstOrDefault(u => (string)u["id"] == idOrName
            || string.Equals((string)u["userPrincipalName"], idOrName, StringComparison.OrdinalIgnoreCase));
        return user is null
            ? (404, new JsonObject { ["error"] = new JsonObject { ["code"] = "Request_ResourceNotFound", ["message"] = $"Resource '{idOrName}' does not exist." } })
            : (200, user.DeepClone());
    }

    private async Task<IResult> CreateUserAsync(HttpRequest request)
    {
        var body = await BodyAsync(request);
        // Only a new userPrincipalName is required here; Graph's create-user also requires
        // accountEnabled, displayName, mailNickname and passwordProfile, and answers 400 without
        // them.
        if (string.IsNullOrEmpty((string)body["userPrincipalName"]) || GetUser((string)body["userPrincipalName"]).Item1 == 200)
            return GraphError(400, "Request_BadRequest", "A new userPrincipalName is required.");
        var user = new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(),
            ["displayName"] = (string)body["displayName"],
            ["userPrincipalName"] = (string)body["userPrincipalName"],
            ["mail"] = (string)body["mail"] ?? (string)body["userPrincipalName"],
        };
        _users[(string)user["id"]] = user;
        return Results.Json(user, statusCode: 201);
    }

    private IResult FindUsers(HttpRequest request)
    {
        // Only a userPrincipalName eq '..' clause is read, so any other $filter leaves the name
        // empty and the list empty, where Graph evaluates the whole filter.
        var name = Regex.Match(request.Query["$filter"].ToString(), "userPrincipalName eq '([^']*)'").Groups[1].Value;
        var found = _users.Values.Where(u => string.Equals((string)u["userPrincipalName"], name, StringComparison.OrdinalIgnoreCase));
        return Results.Json(new JsonObject { ["value"] = new JsonArray(found.Select(u => u.DeepClone()).ToArray()) });
    }

    private async Task<IResult> SetPhotoAsync(HttpRequest request, string id)
    {
        if (GetUser(id).Item1 != 200)
            return Answer(GetUser(id));
        using var bytes = new MemoryStream();
        await request.Body.CopyToAsync(bytes);
        _photos[id] = (bytes.ToArray(), request.ContentType ?? "image/jpeg");
        return Results.Ok();
    }

    private IResult Photo(string id) => _photos.TryGetValue(id, out var photo)
        ? Results.File(photo.Bytes, photo.Type)
        : GraphError(404, "ImageNotFound", "The photo wasn't found.");

    /// <summary>A chat member of the user bound by "user@odata.bind" (…/users('id')), or null for an unknown user.</summary>
    private JsonObject Member(JsonObject binding, string tenant)
    {
        var userId = Regex.Match((string)binding["user@odata.bind"] ?? "", @"users\('([^']+)'\)").Groups[1].Value;
        if (GetUser(userId) is not (200, JsonObject user))
            return null;
        return new JsonObject
        {
            ["@odata.type"] = "#microsoft.graph.aadUserConversationMember",
            ["id"] = Guid.NewGuid().ToString(),
            ["roles"] = binding["roles"]?.DeepClone() ?? new JsonArray(),
            ["displayName"] = (string)user["displayName"],
            ["visibleHistoryStartDateTime"] = (string)binding["visibleHistoryStartDateTime"] ?? "0001-01-01T00:00:00Z",
            ["userId"] = (string)user["id"],
            ["email"] = (string)user["mail"],
            ["tenantId"] = tenant,
        };
    }

    private async Task<IResult> CreateChatAsync(HttpContext context)
    {
        var body = await BodyAsync(context.Request);
        var tenant = (string)context.Items["tenant"];
        var members = (body["members"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(m => Member(m, tenant)).ToList();
        if (members.Count == 0 || members.Contains(null))
            return GraphError(400, "BadRequest", "Every member must bind a known user.");

        // A missing chatType becomes group, and the member count is not checked against it; Graph
        // requires chatType, and exactly two members for a oneOnOne chat.
        var chat = new JsonObject
        {
            ["id"] = $"19:{Guid.NewGuid():N}@thread.v2",
            ["topic"] = (string)body["topic"],
            ["createdDateTime"] = Now(),
            ["lastUpdatedDateTime"] = Now(),
            ["chatType"] = (string)body["chatType"] ?? "group",
            ["tenantId"] = tenant,
        };
        _chats[(string)chat["id"]] = chat;
        _members[(string)chat["id"]] = members;
        _messages[(string)chat["id"]] = new List<JsonObject>();
        return Results.Json(chat, statusCode: 201);
    }

    private IResult GetChat(HttpRequest request, string id)
    {
        if (!_chats.TryGetValue(id, out var chat))
            return GraphError(404, "NotFound", $"Chat '{id}' not found.");
        var answer = chat.DeepClone().AsObject();
        if (request.Query["$expand"] == "members")
            lock (_members[id])
                answer["members"] = new JsonArray(_members[id].Select(m => m.DeepClone()).ToArray());
        return Results.Json(answer);
    }

    private async Task<IResult> AddMemberAsync(HttpContext context, string id)
    {
        if (!_members.TryGetValue(id, out var members))
            return GraphError(404, "NotFound", $"Chat '{id}' not found.");
        var member = Member(await BodyAsync(context.Request), (string)context.Items["tenant"]);
        if (member is null)
            return GraphError(400, "BadRequest", "The member must bind a known user.");
        lock (members)
        {
            members.RemoveAll(m => (string)m["userId"] == (string)member["userId"]);
            members.Add(member);
        }
        return Results.Json(member, statusCode: 201);
    }

    private IResult ListMessages(HttpRequest request, string id)
    {
        if (!_messages.TryGetValue(id, out var messages))
            return GraphError(404, "NotFound", $"Chat '{id}' not found.");
        // Only the newest $top messages (20 by default) are returned, with no @odata.nextLink, so
        // older messages can't be paged to as they can in Graph.
        var top = int.TryParse(request.Query["$top"], out var n) ? n : 20;
        lock (messages)
            return Results.Json(new JsonObject { ["value"] = new JsonArray(messages.AsEnumerable().Reverse().Take(top).Select(m => m.DeepClone()).ToArray()) });
    }

    private IResult GetMessage(string id, string messageId)
    {
        if (!_messages.TryGetValue(id, out var messages))
            return GraphError(404, "NotFound", $"Chat '{id}' not found.");
        lock (messages)
        {
            var message = messages.FirstOrDefault(m => (string)m["id"] == messageId);
            return message is null ? GraphError(404, "NotFound", $"Message '{messageId}' not found.") : Results.Json(message.DeepClone());
        }
    }

    private async Task<IResult> PostMessageAsync(HttpContext context, string id)
    {
        if (!_messages.TryGetValue(id, out var messages))
            return GraphError(404, "NotFound", $"Chat '{id}' not found.");
        var body = await BodyAsync(context.Request);
        // The sender is whichever known user from.user.id names; Graph takes the sender from the
        // signed-in user of the token.
        if (GetUser((string)body["from"]?["user"]?["id"]) is not (200, JsonObject user) || string.IsNullOrEmpty((string)body["body"]?["content"]))
            return GraphError(400, "BadRequest", "A body with content and a known sender (from.user.id) are required.");

        var message = new JsonObject
        {
            ["id"] = Interlocked.Increment(ref _lastMessageId).ToString(),
            ["chatId"] = id,
            ["messageType"] = "message",
            ["createdDateTime"] = Now(),
            ["lastModifiedDateTime"] = Now(),
            ["deletedDateTime"] = null,
            ["importance"] = "normal",
            ["body"] = new JsonObject { ["contentType"] = (string)body["body"]["contentType"] ?? "text", ["content"] = (string)body["body"]["content"] },
            ["from"] = new JsonObject
            {
                ["user"] = new JsonObject
                {
                    ["@odata.type"] = "#microsoft.graph.teamworkUserIdentity",
                    ["id"] = (string)user["id"],
                    ["displayName"] = (string)user["displayName"],
                    ["userIdentityType"] = "aadUser",
                    ["tenantId"] = (string)context.Items["tenant"],
                },
            },
        };
        lock (messages)
            messages.Add(message);
        // Delivery to every subscriber is awaited before the message is answered, so the poster
        // waits on each notification URL; Graph answers first and delivers notifications
        // afterwards.
        await NotifyAsync(id, (string)message["id"]);
        return Results.Json(message, statusCode: 201);
    }

    /// <summary>Sends a "created" change notification to every live subscription on the chat's messages.</summary>
    private async Task NotifyAsync(string chatId, string messageId)
    {
        var resource = $"chats('{chatId}')/messages('{messageId}')";
        foreach (var subscription in _subscriptions.Values.Where(s => (string)s["resource"] == $"/chats/{chatId}/messages"
                     && DateTime.Parse((string)s["expirationDateTime"]).ToUniversalTime() > DateTime.UtcNow))
        {
            var notification = new JsonObject
            {
                ["value"] = new JsonArray(new JsonObject
                {
                    ["subscriptionId"] = (string)subscription["id"],
                    ["subscriptionExpirationDateTime"] = (string)subscription["expirationDateTime"],
                    ["changeType"] = "created",
                    ["resource"] = resource,
                    ["clientState"] = (string)subscription["clientState"],
                    ["tenantId"] = (string)_chats[chatId]["tenantId"],
                    ["resourceData"] = new JsonObject { ["id"] = messageId, ["@odata.type"] = "#Microsoft.Graph.chatMessage", ["@odata.id"] = resource },
                }),
            };
            // Each notification is tried once, while Graph retries a failed delivery for up to
            // four hours.
            try
            {
                using var content = new StringContent(notification.ToJsonString(), Encoding.UTF8, "application/json");
                (await _notifier.PostAsync((string)subscription["notificationUrl"], content)).Dispose();
            }
            catch (Exception)
            {
                // as Graph does, a notification that can't be delivered is dropped
            }
        }
    }

    private async Task<IResult> SubscribeAsync(HttpContext context)
    {
        var body = await BodyAsync(context.Request);
        string url = (string)body["notificationUrl"], resource = (string)body["resource"];
        if (!Uri.TryCreate(url, UriKind.Absolute, out _) || resource is null || !_chats.ContainsKey(Regex.Match(resource, "^/chats/([^/]+)/messages$").Groups[1].Value))
            return GraphError(400, "InvalidRequest", "An absolute notificationUrl and a resource /chats/{id}/messages of a known chat are required.");

        var validationToken = Guid.NewGuid().ToString("N");
        try
        {
            // The echo is awaited for as long as the HttpClient's timeout allows; Graph gives the
            // notification URL 10 seconds to return the token.
            using var echo = await _notifier.PostAsync(QueryHelpers.AddQueryString(url, "validationToken", validationToken), null);
            if (!echo.IsSuccessStatusCode || await echo.Content.ReadAsStringAsync() != validationToken)
                return GraphError(400, "InvalidRequest", "Subscription validation request failed. Response must exactly match validationToken query parameter.");
        }
        catch (HttpRequestException e)
        {
            return GraphError(400, "InvalidRequest", $"Subscription validation request failed: {e.Message}");
        }

        var subscription = new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(),
            ["resource"] = resource,
            ["changeType"] = (string)body["changeType"],
            ["notificationUrl"] = url,
            ["clientState"] = (string)body["clientState"],
            ["expirationDateTime"] = (string)body["expirationDateTime"] ?? DateTime.UtcNow.AddHours(1).ToString("o"),
        };
        _subscriptions[(string)subscription["id"]] = subscription;
        return Results.Json(subscription, statusCode: 201);
    }

    private async Task<IResult> CreateSiteAsync(HttpRequest request)
    {
        var body = await BodyAsync(request);
        var site = new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(),
            ["displayName"] = (string)body["displayName"],
            ["webUrl"] = (string)body["webUrl"],
            ["parentId"] = (string)body["parentId"] ?? "root",
        };
        lock (_sites)
            _sites.Add(site);
        return Results.Json(site, statusCode: 201);
    }

    private async Task<IResult> BatchAsync(HttpRequest request)
    {
        var body = await BodyAsync(request);
        var graphBase = $"{BaseOf(request)}v1.0/";
        var responses = new JsonArray();
        foreach (var sub in (body["requests"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
        {
            // Each non-GET request gets 405, and the number of requests is not limited; Graph
            // serves other methods in a batch and takes at most 20 requests.
            var (status, answer) = (string)sub["method"] == "GET"
                ? BatchGet(((string)sub["url"] ?? "").TrimStart('/'), graphBase)
                : (405, new JsonObject { ["error"] = new JsonObject { ["code"] = "BadRequest", ["message"] = "Only GET is served in a batch." } });
            responses.Add(new JsonObject { ["id"] = (string)sub["id"], ["status"] = status, ["body"] = answer });
        }
        return Results.Json(new JsonObject { ["responses"] = responses });
    }

    private (int, JsonNode) BatchGet(string url, string graphBase)
    {
        var parts = url.Split('?', 2);
        var path = parts[0].StartsWith("v1.0/") ? parts[0]["v1.0/".Length..] : parts[0];
        var query = QueryHelpers.ParseQuery(parts.Length > 1 ? parts[1] : "");
        var segments = path.Split('/');

        if (segments is ["users", var user])
            return GetUser(Uri.UnescapeDataString(user));

        List<JsonObject> sites;
        lock (_sites)
            sites = segments switch
            {
                ["sites", "getAllSites"] => _sites.Where(s => Matches(s, query.GetValueOrDefault("$filter"))).ToList(),
                ["sites", "root", "sites"] or [var _, "sites"] or ["sites", var _, "sites"] =>
                    _sites.Where(s => (string)s["parentId"] == segments[^2]).ToList(),
                _ => null,
            };
        if (sites is null)
            return (400, new JsonObject { ["error"] = new JsonObject { ["code"] = "BadRequest", ["message"] = $"Unsupported request: {url}" } });

        var skip = int.TryParse(query.GetValueOrDefault("$skiptoken"), out var s) ? s : 0;
        var top = int.TryParse(query.GetValueOrDefault("$top"), out var t) ? t : sites.Count;
        var select = query.GetValueOrDefault("$select").ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
        var page = new JsonObject
        {
            ["value"] = new JsonArray(sites.Skip(skip).Take(top)
                .Select(site => new JsonObject(site.Where(p => select.Length == 0 || select.Contains(p.Key)).Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone()))))
                .ToArray()),
        };
        if (skip + top < sites.Count)
        {
            var next = query.Where(q => q.Key != "$skiptoken").ToDictionary(q => q.Key, q => (string)q.Value);
            // The $skiptoken is the plain count of sites already served, whereas Graph's skip
            // tokens are opaque.
            next["$skiptoken"] = (skip + top).ToString();
            page["@odata.nextLink"] = QueryHelpers.AddQueryString(graphBase + path, next);
        }
        return (200, page);
    }

    /// <summary>Whether the site meets every contains(field,'text') of the $filter (joined by "and"), ignoring case.</summary>
    private static bool Matches(JsonObject site, string filter) =>
        Regex.Matches(filter ?? "", @"contains\((\w+),\s*'([^']*)'\)").All(m =>
            ((string)site[m.Groups[1].Value] ?? "").Contains(m.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
}
