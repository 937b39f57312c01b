/*
 * No explicit values, so members run from 0 to 7 in the order declared (Chat names the same value as Text); reordering them changes
 * their numbers.
 */
namespace Attain.Contract.Enums;

public enum DeploymentType
{
    OpenAI,
    AzureOpenAI,
    Anthropic,
    Realtime,
    Transcription,

    // Kinds the AI module's seed and chat code name: a text (chat) model deployment and its uses.
    Text,
    Chat = Text,
    Assistant,
    TelemetryScan,
}
