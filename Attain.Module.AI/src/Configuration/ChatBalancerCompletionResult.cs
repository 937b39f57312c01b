/*
 * Bundles an optional chat completion result with the chat client and balancer deployment it
 * belongs to.
 */
using OpenAI.Chat;

namespace Attain.Module.AI.Configuration;

public class ChatBalancerCompletionResult
{
    public System.ClientModel.ClientResult<OpenAI.Chat.ChatCompletion>? Completion { get; set; }
    public ChatClient ChatClient { get; set; }
    public ChatBalancerDeployment Deployment { get; set; }
}
