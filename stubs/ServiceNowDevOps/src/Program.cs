// Stands in for ServiceNow and Azure DevOps: starts the plain stand-in of both on 127.0.0.1:<--port>.
namespace Attain.Stubs.ServiceNowDevOps;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var port = 5310;
        foreach (var arg in args)
            if (arg.StartsWith("--port=", StringComparison.Ordinal))
                port = int.Parse(arg["--port=".Length..]);

        await using var app = await ServiceNowDevOpsStandIn.StartAsync(port);
        Console.WriteLine($"ServiceNow and DevOps stand-in listening on {ServiceNowDevOpsStandIn.Address(app)}");
        await app.WaitForShutdownAsync();
    }
}
