namespace Attain.Module.AI.Configuration;

/// <summary>
/// One chat model deployment the <see cref="AzureOpenAIChatBalancer"/> rotates over: the Azure
/// OpenAI resource host, the deployment name and its key.
/// </summary>
public class ChatBalancerDeployment
{
    public string Host { get; set; }
    public string Name { get; set; }
    public string ApiKey { get; set; }
}
