namespace Attain.Module.AI.Contract;

public enum DeploymentType
{
    OpenAI,
    AzureOpenAI,
    Anthropic,
    /// <summary>Retired — real-time voice is now the Glide agent (GlideAgentService).</summary>
    Realtime,
    /// <summary>Retired — legacy transcription deployments; dictation rides the Glide agent's
    /// gpt-realtime-whisper transcription (GlideAgentService.GenerateVoiceTranscriptionAsync).</summary>
    Transcription
}
