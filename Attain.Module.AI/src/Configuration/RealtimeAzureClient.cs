using System.Net.Http.Headers;
using System.Text;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Attain.Module.AI.Configuration;

/// <summary>
/// HTTP client for Azure OpenAI realtime models. The /openai/v1 paths are
/// appended to the deployment host.
/// </summary>
public class RealtimeAzureClient
{
    /// <summary>
    /// Factory from which each call below creates a fresh default client per request; the class
    /// keeps no other state.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;

    public RealtimeAzureClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }
    /// <summary>
    /// Mint an ephemeral realtime client secret. POST /realtime/client_secrets
    /// with session.type=realtime; when a transcription model is given, server
    /// VAD is configured without automatic response creation.
    /// </summary>
    public async Task<RealtimeClientSecretModel> MintClientSecretAsync(GAIChatDeployment deployment, string transcriptionModel = null, string instructions = null, IList<object> toolSchemas = null, CancellationToken cancellationToken = default)
    {
        // RequireHost throws before any request is built, so a deployment without a host never
        // reaches the network.
        var host = RequireHost(deployment);
        var request = new HttpRequestMessage(HttpMethod.Post, $"{host}/openai/v1/realtime/client_secrets");
        // Minting authenticates with the deployment's long-lived key; StartCallAsync instead uses
        // the short-lived secret this method returns.
        request.Headers.Add("api-key", deployment.APIKey);
        // A null deployment name is sent as an empty model string rather than omitted.
        var session = new Dictionary<string, object> { ["type"] = "realtime", ["model"] = deployment.Name ?? string.Empty };
        if (!string.IsNullOrWhiteSpace(instructions)) session["instructions"] = instructions;
        var audio = new Dictionary<string, object>();
        if (transcriptionModel != null)
        {
            audio["transcription"] = new { model = transcriptionModel };
            // create_response:false: VAD still segments and transcribes, but
            // the model does not answer on its own.
            audio["turn_detection"] = new Dictionary<string, object> { ["type"] = "server_vad", ["create_response"] = false };
        }
        // The audio block stays empty unless a transcription model was given, so without one the
        // session carries no audio settings at all.
        if (audio.Count > 0) session["audio"] = new { input = audio };
        // Both keys are set only for a non-empty list; a null or empty list leaves tool settings
        // to the service.
        if (toolSchemas != null && toolSchemas.Count > 0)
        {
            session["tools"] = toolSchemas;
            session["tool_choice"] = "auto";
        }
        var body = new { session = session };
        request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        using var response = await _httpClientFactory.CreateClient().SendAsync(request, cancellationToken);
        var content = await response.Content.ReadAsStringAsync(cancellationToken);
        // The error message carries the raw response body so the service's explanation is not
        // lost.
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"Realtime client-secret mint failed with status {(int)response.StatusCode}: {content}");

        // Throws if the body is not a JSON object, so a success status with a non-object body
        // surfaces as a parse error.
        var parsed = JObject.Parse(content);
        // Read the effective session tuning back from the returned session.
        var inputAudio = ChildObject(ChildObject(ChildObject(parsed, "session"), "audio"), "input");
        // ChildObject returns null at any missing or non-object level, so an absent section makes
        // every tuning field below null instead of throwing.
        var turnDetection = ChildObject(inputAudio, "turn_detection");
        var noiseReduction = ChildObject(inputAudio, "noise_reduction");
        // True only when the returned session explicitly has create_response false; a missing
        // value or true both give false.
        var manualResponseCreation = turnDetection?.Value<bool?>("create_response") == false;
        var tuning = new RealtimeSessionTuningModel
        {
            Threshold = turnDetection?.Value<double?>("threshold"),
            SilenceDurationMs = turnDetection?.Value<int?>("silence_duration_ms"),
            PrefixPaddingMs = turnDetection?.Value<int?>("prefix_padding_ms"),
            InterruptResponse = turnDetection?.Value<bool?>("interrupt_response"),
            NoiseReduction = noiseReduction?.Value<string>("type")
        };
        return new RealtimeClientSecretModel
        {
            Value = parsed.Value<string>("value") ?? string.Empty,
            ExpiresAt = parsed.Value<long?>("expires_at") ?? 0,
            SessionJson = parsed["session"]?.ToString(Formatting.None),
            DeploymentName = deployment.Name ?? string.Empty,
            ManualResponseCreation = manualResponseCreation,
            Tuning = tuning
        };
    }

    /// <summary>
    /// Returns null when the token is not a JObject or the child is absent or not an object, which
    /// lets lookups chain without checks.
    /// </summary>
    private static JObject ChildObject(JToken token, string name) => (token as JObject)?[name] as JObject;

    /// <summary>
    /// Negotiate the WebRTC call server-side. POST /realtime/calls with the
    /// browser's SDP offer, authorized by the ephemeral client secret. The
    /// call ID is taken from the Location header of the response.
    /// </summary>
    public async Task<RealtimeCallResponse> StartCallAsync(GAIChatDeployment deployment, string ephemeralKey, string sdpOffer, CancellationToken cancellationToken = default)
    {
        var host = RequireHost(deployment);
        var request = new HttpRequestMessage(HttpMethod.Post, $"{host}/openai/v1/realtime/calls?webrtcfilter=on");
        // Unlike minting, this call is authorized with the ephemeral secret as a bearer token, not
        // the api-key header.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ephemeralKey);
        request.Content = new StringContent(sdpOffer, Encoding.UTF8, "application/sdp");
        using var response = await _httpClientFactory.CreateClient().SendAsync(request, cancellationToken);
        var content = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"Realtime call creation failed with status {(int)response.StatusCode}: {content}");

        // The call ID comes only from the Location header; the body is kept whole as the SDP
        // answer.
        var callId = ExtractCallId(response);
        if (string.IsNullOrEmpty(callId))
            throw new InvalidOperationException("Realtime call creation returned no call ID in the Location header; the control WebSocket cannot attach without it.");
        return new RealtimeCallResponse { CallId = callId, SdpAnswer = content };
    }

    private static string ExtractCallId(HttpResponseMessage response)
    {
        // OriginalString keeps the header as sent, whether it is absolute or relative.
        var location = response.Headers.Location?.OriginalString;
        if (string.IsNullOrEmpty(location)) return string.Empty;
        // The query is dropped and trailing slashes trimmed before taking the last segment, e.g.
        // "/openai/v1/realtime/calls/abc/?x=1" gives "abc".
        var path = location.Split('?')[0].TrimEnd('/');
        var slash = path.LastIndexOf('/');
        // With no slash the whole path is taken as the ID.
        return slash < 0 ? path : path[(slash + 1)..];
    }

    private static string RequireHost(GAIChatDeployment deployment)
    {
        var host = deployment.Host?.TrimEnd('/');
        // Only a null host throws; an empty string passes through unchanged.
        if (host == null)
            throw new InvalidOperationException($"Realtime deployment #{deployment.Id} has no host configured.");
        return host;
    }
}
