/*
 * Typed Microsoft Graph client of the Teams chat features, registered by AttainModuleMessaging with
 * AddHttpClient<TeamsChatApiHelper>(). It signs in with the client-credentials grant of the
 * Integrations:Teams settings and talks to the Graph base address of those settings
 * (GraphBaseUrl, LoginBaseUrl), so that a local stand-in can answer. Results are handed back as
 * the parsed JSON (JObject/JArray); a failed call gives a JObject with an "error" member.
 */
using Attain.Contract;
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Text;

namespace Attain.Module.Messaging.Core;

public class TeamsChatApiHelper
{
    private const string DefaultGraphBaseUrl = "https://graph.microsoft.com/v1.0/";
    private const string DefaultLoginBaseUrl = "https://login.microsoftonline.com/";

    private readonly HttpClient _httpClient;
    private readonly IAttainSettingsProvider _settingsProvider;

    private string _token;
    private DateTime _tokenExpiresAt;

    public TeamsChatApiHelper(HttpClient httpClient, IAttainSettingsProvider settingsProvider)
    {
        _httpClient = httpClient;
        _settingsProvider = settingsProvider;
    }

    private TeamsIntegrationSettings Settings => _settingsProvider.GetIntegrations()?.Teams ?? new TeamsIntegrationSettings();

    private static string WithSlash(string url, string fallback)
    {
        var value = string.IsNullOrWhiteSpace(url) ? fallback : url.Trim();
        return value.EndsWith('/') ? value : value + "/";
    }

    private Uri GraphUri(string relative) => new Uri(new Uri(WithSlash(Settings.GraphBaseUrl, DefaultGraphBaseUrl)), relative);

    private async Task<string> GetTokenAsync()
    {
        if (_token != null && DateTime.UtcNow < _tokenExpiresAt)
            return _token;

        var settings = Settings;
        var tokenUri = new Uri(new Uri(WithSlash(settings.LoginBaseUrl, DefaultLoginBaseUrl)), $"{settings.TenantId}/oauth2/v2.0/token");
        var form = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "client_id", settings.ClientId ?? string.Empty },
            { "scope", "https://graph.microsoft.com/.default" },
            { "client_secret", settings.ClientToken ?? string.Empty },
            { "grant_type", "client_credentials" },
        });

        using var response = await _httpClient.PostAsync(tokenUri, form);
        var text = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new AttainException($"Graph authentication failed: {text}");

        var values = JObject.Parse(text);
        _token = values.Value<string>("access_token");
        var expiresIn = values.Value<int?>("expires_in") ?? 3600;
        _tokenExpiresAt = DateTime.UtcNow.AddSeconds(Math.Max(0, expiresIn - 60));
        return _token;
    }

    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string relative, object body = null)
    {
        var request = new HttpRequestMessage(method, GraphUri(relative));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await GetTokenAsync());
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        if (body != null)
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        return await _httpClient.SendAsync(request);
    }

    /// <summary>
    /// The parsed answer; a failure answers with a JObject whose "error" member holds the error text.
    /// </summary>
    private async Task<JToken> SendJsonAsync(HttpMethod method, string relative, object body = null)
    {
        try
        {
            using var response = await SendAsync(method, relative, body);
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                return new JObject { ["error"] = string.IsNullOrEmpty(text) ? response.StatusCode.ToString() : text };
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
        }
        catch (Exception ex)
        {
            return new JObject { ["error"] = ex.Message };
        }
    }

    /// <summary>
    /// Creates a group chat with the chat's title as topic and its participants (by directory user
    /// id) as owners.
    /// </summary>
    public async Task<dynamic> CreateTeamsChatAsync(TeamsChatModel teamsChat)
    {
        var members = (teamsChat.Participants ?? new List<TeamsChatParticipantModel>())
            .Where(p => !string.IsNullOrEmpty(p.UserId))
            .Select(p => new Dictionary<string, object>
            {
                { "@odata.type", "#microsoft.graph.aadUserConversationMember" },
                { "roles", new[] { "owner" } },
                { "user@odata.bind", GraphUri($"users('{p.UserId}')").ToString() },
            })
            .ToList();

        var body = new Dictionary<string, object>
        {
            { "chatType", members.Count > 2 ? "group" : "oneOnOne" },
            { "topic", teamsChat.Title },
            { "members", members },
        };
        if (members.Count <= 2)
            body.Remove("topic");

        return await SendJsonAsync(HttpMethod.Post, "chats", body);
    }

    /// <summary>
    /// Adds a directory user back to a chat as a member that sees the whole chat history.
    /// </summary>
    public async Task<dynamic> AddChatMemberAsync(string chatId, string userId)
    {
        var body = new Dictionary<string, object>
        {
            { "@odata.type", "#microsoft.graph.aadUserConversationMember" },
            { "roles", new[] { "owner" } },
            { "user@odata.bind", GraphUri($"users('{userId}')").ToString() },
            { "visibleHistoryStartDateTime", "0001-01-01T00:00:00Z" },
        };
        return await SendJsonAsync(HttpMethod.Post, $"chats/{Uri.EscapeDataString(chatId ?? string.Empty)}/members", body);
    }

    public async Task<dynamic> GetTeamsChatAsync(string chatId, bool expandMembers)
    {
        var relative = $"chats/{Uri.EscapeDataString(chatId ?? string.Empty)}" + (expandMembers ? "?$expand=members" : string.Empty);
        return await SendJsonAsync(HttpMethod.Get, relative);
    }

    public async Task<dynamic> GetTeamsChatMessageAsync(string chatId, string messageId)
    {
        var relative = $"chats/{Uri.EscapeDataString(chatId ?? string.Empty)}/messages/{Uri.EscapeDataString(messageId ?? string.Empty)}";
        var message = await SendJsonAsync(HttpMethod.Get, relative);
        if (message is JObject obj && obj["error"] == null && obj["chatId"] == null)
            obj["chatId"] = chatId;
        return message;
    }

    /// <summary>
    /// The newest messages of a chat (one page of at most 50, Graph's largest page for chat
    /// messages), newest first: a JObject whose "value" member holds the messages.
    /// </summary>
    public async Task<dynamic> GetTeamsChatMessagesAsync(string chatId)
    {
        return await SendJsonAsync(HttpMethod.Get, $"chats/{Uri.EscapeDataString(chatId ?? string.Empty)}/messages?$top=50");
    }

    /// <summary>
    /// Subscribes to the messages of a chat for the given number of hours (Graph caps chat
    /// message subscriptions at one hour without lifecycle notifications).
    /// </summary>
    public async Task<dynamic> SubscribeAsync(string chatId, double hours)
    {
        var body = new Dictionary<string, object>
        {
            { "changeType", "created,updated,deleted" },
            { "notificationUrl", Settings.NotificationUrl },
            { "resource", $"/chats/{chatId}/messages" },
            { "expirationDateTime", DateTime.UtcNow.AddHours(hours).ToString("o") },
            { "clientState", Guid.NewGuid().ToString("N") },
        };
        return await SendJsonAsync(HttpMethod.Post, "subscriptions", body);
    }

    public async Task<dynamic> GetSubscriptionAsync(string subscriptionId)
    {
        return await SendJsonAsync(HttpMethod.Get, $"subscriptions/{Uri.EscapeDataString(subscriptionId ?? string.Empty)}");
    }

    public async Task<dynamic> GetUserAsync(string userId)
    {
        return await SendJsonAsync(HttpMethod.Get, $"users/{Uri.EscapeDataString(userId ?? string.Empty)}");
    }

    /// <summary>
    /// Looks up several directory users in one $batch call (keyed by the caller's ids, the values
    /// being user ids or principal names) and answers with a JArray of the users found.
    /// </summary>
    public async Task<dynamic> GetUsersAsync(Dictionary<int, string> users)
    {
        var result = new JArray();
        var wanted = users.Where(u => !string.IsNullOrEmpty(u.Value)).ToList();

        // Graph takes at most 20 requests per batch.
        foreach (var chunk in wanted.Chunk(20))
        {
            var body = new
            {
                requests = chunk.Select(u => new
                {
                    id = u.Key.ToString(),
                    method = "GET",
                    url = $"/users/{Uri.EscapeDataString(u.Value)}?$select=id,displayName,userPrincipalName,mail",
                }).ToArray()
            };

            var answer = await SendJsonAsync(HttpMethod.Post, "$batch", body);
            if (answer is JObject obj && obj["responses"] is JArray responses)
            {
                foreach (var response in responses.OfType<JObject>())
                {
                    if (response.Value<int?>("status") == 200 && response["body"] is JObject user)
                        result.Add(user);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// The photo of a directory user (size as "48", "64", ... "648"; none: the largest), or an
    /// empty array when the user has none.
    /// </summary>
    public async Task<byte[]> GetUserPhotoAsync(string userId, string size = null)
    {
        var relative = string.IsNullOrEmpty(size)
            ? $"users/{Uri.EscapeDataString(userId ?? string.Empty)}/photo/$value"
            : $"users/{Uri.EscapeDataString(userId ?? string.Empty)}/photos/{size}x{size}/$value";

        using var response = await SendAsync(HttpMethod.Get, relative);
        if (!response.IsSuccessStatusCode)
            return Array.Empty<byte>();
        return await response.Content.ReadAsByteArrayAsync();
    }
}
