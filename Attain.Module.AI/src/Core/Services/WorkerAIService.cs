/*
 * Sends prompts, images and embedding requests to an Azure OpenAI deployment and counts prompt
 * tokens. Each request reads the endpoint, API key and deployment name from REFSetting rows
 * through Db. It then builds a new AzureOpenAIClient with retries turned off and makes a single
 * call. The only state kept between calls is a cache of Tiktoken tokenizers, keyed by deployment
 * name. Token counting first tries that deployment's tokenizer, then a gpt-3.5-turbo tokenizer,
 * and finally a character-length estimate.
 */
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Contract.Services;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.ML.Tokenizers;
using OpenAI.Chat;
using System.Collections.Concurrent;
using System.Text.Json;

namespace Attain.Module.AI.Core.Services;

[ServiceExport(typeof(IWorkerAIService), typeof(IAiCoreUtilityService), DependencyScope.Transient)]
public class WorkerAIService : AiCoreService, IWorkerAIService
{
    /// <summary>
    /// Keys ignore case, so "GPT-4o-mini" and "gpt-4o-mini" share one entry. Only successfully
    /// created tokenizers are stored, so a deployment with no tokenizer goes through creation again
    /// on every call.
    /// </summary>
    private readonly ConcurrentDictionary<string, Tokenizer> _tokenizers = new(StringComparer.OrdinalIgnoreCase);

    public WorkerAIService(AiCoreDependencies coreDependencies) : base(coreDependencies) { }

    public async Task<string> GenerateCompletionAsync(string prompt, int maxTokens = 300, CancellationToken cancellationToken = default)
    {
        ChatClient client = await GetChatClientInstanceAsync(cancellationToken);

        ChatCompletion completion = await client.CompleteChatAsync([
            ChatMessage.CreateUserMessage(prompt)
        ], new ChatCompletionOptions { MaxOutputTokenCount = maxTokens }, cancellationToken);

        // Only the first content part is read. An empty content list yields the placeholder text
        // rather than null or an exception.
        return (completion.Content.FirstOrDefault()?.Text) ?? "(worker agent did not return any text response)";
    }

    public async Task<string> GenerateImageDescriptionAsync(byte[] imageBytes, string prompt = "Describe this image in detail.", int maxTokens = 300, CancellationToken cancellationToken = default)
    {
        ChatClient client = await GetChatClientInstanceAsync(cancellationToken);

        ChatCompletion response = await client.CompleteChatAsync([
            ChatMessage.CreateUserMessage(
                ChatMessageContentPart.CreateTextPart(prompt),
                ChatMessageContentPart.CreateImagePart(BinaryData.FromBytes(imageBytes), "image/png")
            )
        ], new ChatCompletionOptions { MaxOutputTokenCount = maxTokens }, cancellationToken);

        return (response.Content.FirstOrDefault()?.Text) ?? "(worker agent did not return any image description)";
    }

    public async Task<float[]> GenerateEmbeddingAsync(string text, string deploymentName = null)
    {
        if (string.IsNullOrWhiteSpace(text))
            throw new ArgumentException("Text cannot be null or empty.", nameof(text));

        // Unlike GetChatClientInstanceAsync, this path does not check for an empty endpoint or
        // key. An empty endpoint reaches the Uri constructor below, which throws
        // UriFormatException.
        string endpoint = (await Db.Set<REFSetting>().AsNoTracking().Where(s => s.InternalRef == "ref*ai-module-endpoint").Select(s => s.Value).FirstOrDefaultAsync()) ?? string.Empty;
        string key = (await Db.Set<REFSetting>().AsNoTracking().Where(s => s.InternalRef == "ref*ai-module-apikey").Select(s => s.Value).FirstOrDefaultAsync()) ?? string.Empty;
        if (string.IsNullOrWhiteSpace(deploymentName))
        {
            deploymentName = (await Db.Set<REFSetting>().AsNoTracking().Where(s => s.InternalRef == "ref*ai-module-embedding-deployment").Select(s => s.Value).FirstOrDefaultAsync()) ?? "text-embedding-3-small";
        }

        Uri endpointUri = new(endpoint);
        Azure.AzureKeyCredential azureKeyCredential = new(key);

        // ClientRetryPolicy(0) allows zero retries, so a throttled or failed request surfaces to
        // the caller straight away.
        Azure.AI.OpenAI.AzureOpenAIClient azureClient = new(endpointUri, azureKeyCredential, new Azure.AI.OpenAI.AzureOpenAIClientOptions { RetryPolicy = new System.ClientModel.Primitives.ClientRetryPolicy(0) });
        OpenAI.Embeddings.EmbeddingClient embeddingClient = azureClient.GetEmbeddingClient(deploymentName);

        System.ClientModel.ClientResult<OpenAI.Embeddings.OpenAIEmbedding> embeddingResult = await embeddingClient.GenerateEmbeddingAsync(text);

        // ToFloats gives a read-only memory view, and ToArray copies it into a new array the
        // caller owns.
        return embeddingResult.Value.ToFloats().ToArray();
    }

    public int EstimateTokens(string text, string deploymentName = null)
    {
        if (string.IsNullOrEmpty(text))
            return 0;

        if (string.IsNullOrEmpty(deploymentName))
        {
            // This is a synchronous query because the method itself is synchronous. The default
            // model name matches the chat deployment default used in GetChatClientInstanceAsync.
            deploymentName = Db.Set<REFSetting>()
                .AsNoTracking()
                .Where(s => s.InternalRef == "ref*ai-module-chat-deployment")
                .Select(s => s.Value)
                .FirstOrDefault() ?? "gpt-4o-mini";
        }

        // Lookup and add are separate steps, so two threads may both build a tokenizer. TryAdd
        // keeps the first one stored, and the other thread still uses its own copy for this count.
        if (!_tokenizers.TryGetValue(deploymentName, out Tokenizer? tokenizer))
        {
            tokenizer = CreateTokenizerOrNull(deploymentName);

            if (tokenizer is not null)
                _tokenizers.TryAdd(deploymentName, tokenizer);
        }

        // With no tokenizer, a 10-character text counts as ceil(10 / 4) = 3 tokens.
        return tokenizer is null
            ? EstimateCharacterTokens(text)
            : tokenizer.CountTokens(text);
    }

    /// <summary>
    /// Only these three exception types lead to the fallback tokenizer; any other exception
    /// propagates to EstimateTokens.
    /// </summary>
    private static Tokenizer? CreateTokenizerOrNull(string deploymentName)
    {
        try
        {
            return TiktokenTokenizer.CreateForModel(deploymentName);
        }
        catch (NotSupportedException)
        {
            return CreateFallbackTokenizerOrNull();
        }
        catch (FileNotFoundException)
        {
            return CreateFallbackTokenizerOrNull();
        }
        catch (TypeInitializationException)
        {
            return CreateFallbackTokenizerOrNull();
        }
    }

    private static Tokenizer? CreateFallbackTokenizerOrNull()
    {
        try
        {
            // The fallback catches a different first exception type (InvalidOperationException)
            // from CreateTokenizerOrNull. A null result here makes EstimateTokens use the
            // character estimate.
            return TiktokenTokenizer.CreateForModel("gpt-3.5-turbo");
        }
        catch (InvalidOperationException)
        {
            return null;
        }
        catch (FileNotFoundException)
        {
            return null;
        }
        catch (TypeInitializationException)
        {
            return null;
        }
    }

    private static int EstimateCharacterTokens(string text)
    {
        // Math.Max keeps any non-empty text at one token or more. For example, 1 character gives
        // ceil(0.25) = 1, and 9 characters give ceil(2.25) = 3.
        return string.IsNullOrEmpty(text) ? 0 : Math.Max(1, (int)Math.Ceiling(text.Length / 4.0));
    }

    private async Task<ChatClient> GetChatClientInstanceAsync(CancellationToken cancellationToken = default)
    {
        // Fetch composite credentials from DB
        string endpoint = (await Db.Set<REFSetting>().AsNoTracking().Where(s => s.InternalRef == "ref*ai-module-endpoint").Select(s => s.Value).FirstOrDefaultAsync(cancellationToken)) ?? string.Empty;
        string key = (await Db.Set<REFSetting>().AsNoTracking().Where(s => s.InternalRef == "ref*ai-module-apikey").Select(s => s.Value).FirstOrDefaultAsync(cancellationToken)) ?? string.Empty;
        // When the setting row is missing, the deployment falls back to gpt-4o-mini, while a
        // missing endpoint or key is an error.
        string deploymentName = (await Db.Set<REFSetting>().AsNoTracking().Where(s => s.InternalRef == "ref*ai-module-chat-deployment").Select(s => s.Value).FirstOrDefaultAsync(cancellationToken)) ?? "gpt-4o-mini";

        // These checks run before the Uri and credential are built, so a missing setting produces
        // an error that names its setting key.
        if (string.IsNullOrWhiteSpace(endpoint))
        {
            throw new InvalidOperationException("AI module endpoint (ref*ai-module-endpoint) is not configured.");
        }

        if (string.IsNullOrWhiteSpace(key))
        {
            throw new InvalidOperationException("AI module API key (ref*ai-module-apikey) is not configured.");
        }

        Uri endpointUri = new(endpoint);
        Azure.AzureKeyCredential azureKeyCredential = new(key);

        Azure.AI.OpenAI.AzureOpenAIClient azureClient = new(endpointUri, azureKeyCredential, new Azure.AI.OpenAI.AzureOpenAIClientOptions { RetryPolicy = new System.ClientModel.Primitives.ClientRetryPolicy(0) });
        return azureClient.GetChatClient(deploymentName);
    }
}
