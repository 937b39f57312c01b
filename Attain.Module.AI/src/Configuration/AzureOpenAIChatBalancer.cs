using System;
using System.ClientModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.AI.OpenAI;
using OpenAI.Chat;

namespace Attain.Module.AI.Configuration;

/// <summary>
/// Spreads chat completions over several Azure OpenAI deployments: clients are handed out in
/// turn, and a completion that a deployment refuses with 429 (rate limit) or a 5xx status is
/// retried once on each of the other deployments before the error is passed on.
/// </summary>
public class AzureOpenAIChatBalancer
{
    /// <summary>The balancer the chat services share; replaced whenever the deployments are read.</summary>
    public static AzureOpenAIChatBalancer Current { get; set; }

    private readonly ChatBalancerDeployment[] _deployments;
    private readonly Dictionary<ChatBalancerDeployment, ChatClient> _clients = new();
    private readonly object _sync = new();
    private int _next;

    public AzureOpenAIChatBalancer(ChatBalancerDeployment[] deployments)
    {
        ArgumentNullException.ThrowIfNull(deployments);
        if (deployments.Length == 0)
            throw new ArgumentException("At least one deployment is required.", nameof(deployments));
        _deployments = deployments;
    }

    /// <summary>The client of the next deployment in turn, and that deployment.</summary>
    public ChatClient GetNextClient(out ChatBalancerDeployment deployment)
    {
        lock (_sync)
        {
            deployment = _deployments[_next];
            _next = (_next + 1) % _deployments.Length;
        }
        return GetClient(deployment);
    }

    /// <summary>
    /// Completes the chat on the given client; on a rate limit or server error moves on to the
    /// other deployments in turn. The result names the client and deployment that answered.
    /// </summary>
    public async Task<ChatBalancerCompletionResult> CompleteChatWithDeploymentAsync(
        ChatClient chatClient,
        ChatBalancerDeployment deployment,
        IEnumerable<ChatMessage> messages,
        ChatCompletionOptions options,
        CancellationToken cancellationToken)
    {
        var messageList = messages as IList<ChatMessage> ?? messages.ToList();
        var client = chatClient ?? GetClient(deployment);
        var attempts = 0;
        while (true)
        {
            try
            {
                var completion = await client.CompleteChatAsync(messageList, options, cancellationToken);
                return new ChatBalancerCompletionResult { Completion = completion, ChatClient = client, Deployment = deployment };
            }
            catch (ClientResultException ex) when ((ex.Status == 429 || ex.Status >= 500) && ++attempts < _deployments.Length)
            {
                client = GetNextClient(out var next);
                if (ReferenceEquals(next, deployment))
                    client = GetNextClient(out next);
                deployment = next;
            }
        }
    }

    private ChatClient GetClient(ChatBalancerDeployment deployment)
    {
        lock (_sync)
        {
            if (!_clients.TryGetValue(deployment, out var client))
            {
                var azureClient = new AzureOpenAIClient(new Uri(deployment.Host), new AzureKeyCredential(deployment.ApiKey));
                client = azureClient.GetChatClient(deployment.Name);
                _clients[deployment] = client;
            }
            return client;
        }
    }
}
