namespace Attain.Module.AI.Contract.Models;

/// <summary>
/// Optional per-session overrides for the Realtime voice configuration — mirrors the Glide form's
/// VAD silence/padding sliders and noise-reduction pick so the admin can dial in their microphone
/// without redeploying. Defaults match what the service mints when every field is left null.
///
/// <para>Only the fields the user actually changes ride the wire; null preserves the SDK default.</para>
/// </summary>
public class RealtimeSessionTuningModel
{
    public double? Threshold { get; set; }
    public int? SilenceDurationMs { get; set; }
    public int? PrefixPaddingMs { get; set; }
    /// <summary>"near_field" | "far_field" | "none" — Realtime's noise-reduction options; blank/null
    /// leaves the field out of the request so the server's default applies.</summary>
    public string NoiseReduction { get; set; }
    /// <summary>When true, enables server VAD with create_response=false + interrupt_response=true
    /// and emits a response.create per detected utterance.</summary>
    public bool? InterruptResponse { get; set; }

    /// <summary>
    /// On/off toggle for the between-turn attachment announcer (live-file mode).
    /// When absent, the server's default applies.
    /// </summary>
    public bool? AnnounceAttachments { get; set; }
}

public class RealtimeCallRequest
{
    /// <summary>
    /// SDP offer produced by the browser's RTCPeerConnection (audio track + datachannel)
    /// after gathering ICE.
    /// </summary>
    public string SdpOffer { get; set; } = string.Empty;

    /// <summary>
    /// Which Attain Session this realtime call's transcript lines should be
    /// recorded against, and re-paint history into on resume. Null on first
    /// connect (no chat exists yet for the tab); the service mints a new
    /// chat and returns its id for the client to cache for every later call.
    /// </summary>
    public int? SessionId { get; set; }

    /// <summary>
    /// The live UI context (Glide) — seeds the voice session with it; omitted elsewhere.
    /// </summary>
    public UiContextModel UiContext { get; set; }

    /// <summary>
    /// The session's signal-grounding source ids (Glide) — the voice agent's
    /// record status reads are scoped to these signals; null = no constraint.
    /// The same projection the completions path derives from SignalsGrounding.SignalIds.
    /// </summary>
    public int[] GroundingSourceIds { get; set; }
}

public class RealtimeCallResponse
{
    public string CallId { get; set; } = string.Empty;
    /// <summary>
    /// Answer SDP returned for the call — the browser applies it via setRemoteDescription
    /// to complete the handshake.
    /// </summary>
    public string SdpAnswer { get; set; } = string.Empty;
    /// <summary>Attain Session this call is persisting history into.</summary>
    public int SessionId { get; set; }
    /// <summary>Effective tuning this session was minted with.</summary>
    public RealtimeSessionTuningModel Tuning { get; set; }
    /// <summary>
    /// Whether the response gate was armed when this session was kicked off.
    /// </summary>
    public bool ResponseGateArmed { get; set; }
}

public class RealtimeTuningDefaultsResponse
{
    /// <summary>Optional appsettings seed (null when none configured) — the panel overlays these
    /// onto its factory defaults.</summary>
    public RealtimeSessionTuningModel Tuning { get; set; }
    /// <summary>Whether the gateway's manual-turns mode is on.</summary>
    public bool ResponseGateArmed { get; set; }
}

/// <summary>
/// Mid-session live-context refresh: the panel re-snapshots its UiContext after an edit
/// and pushes it here so the live realtime session can be re-grounded without a reconnect.
/// Same wire shape as the connect-time fields.
/// </summary>
public class RealtimeContextUpdateRequest
{
    public UiContextModel UiContext { get; set; }
    public int[] GroundingSourceIds { get; set; }
}

public class RealtimeClientSecretModel
{
    public string Value { get; set; } = string.Empty;
    public long ExpiresAt { get; set; }
    public string DeploymentName { get; set; } = string.Empty;
    /// <summary>
    /// Exact session.update the WebRTC client sends on its data channel at session.created.
    /// Null leaves the client-authored defaults.
    /// </summary>
    public string SessionJson { get; set; }

    /// <summary>
    /// Manual-turns mode: the client drives response.create per eligible utterance instead of
    /// relying on Realtime's per-utterance auto-responses.
    /// </summary>
    public bool ManualResponseCreation { get; set; }

    /// <summary>Effective tuning this session was minted with — the client reads it back to prefill its tuning panel.</summary>
    public RealtimeSessionTuningModel Tuning { get; set; }
}
