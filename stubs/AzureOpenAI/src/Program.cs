// Stands in for the Azure OpenAI service: starts the plain chat-completions and Assistants stand-in on 127.0.0.1:<--port>.
namespace Attain.Stubs.AzureOpenAI;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var port = 5300;
        foreach (var arg in args)
            if (arg.StartsWith("--port=", StringComparison.Ordinal))
                port = int.Parse(arg["--port=".Length..]);

        await using var app = await AzureOpenAIStandIn.StartAsync(port);
        Console.WriteLine($"Azure OpenAI stand-in listening on {AzureOpenAIStandIn.Address(app)}");
        await app.WaitForShutdownAsync();
    }
}
