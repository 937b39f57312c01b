/*
 * No explicit values, so members run from 0 to 4 in the order declared; reordering them changes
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
}
