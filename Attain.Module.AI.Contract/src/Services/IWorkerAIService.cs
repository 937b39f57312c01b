/*
 * Text completion capped by maxTokens, image description from bytes with a default prompt,
 * embedding vectors and token estimates. Embedding and estimation both take an optional deployment
 * name that defaults to null.
 */
namespace Attain.Module.AI.Contract.Services;

public interface IWorkerAIService
{
    Task<string> GenerateCompletionAsync(string prompt, int maxTokens = 300, CancellationToken cancellationToken = default);
    Task<string> GenerateImageDescriptionAsync(byte[] imageBytes, string prompt = "Describe this image in detail.", int maxTokens = 300, CancellationToken cancellationToken = default);
    Task<float[]> GenerateEmbeddingAsync(string text, string deploymentName = null);
    int EstimateTokens(string text, string deploymentName = null);
}
