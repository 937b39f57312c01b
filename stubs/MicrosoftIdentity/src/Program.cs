// Stands in for the Microsoft identity platform, Azure AD, ADFS and Microsoft Graph: starts the plain stand-in on
// 127.0.0.1:<--port>.
namespace Attain.Stubs.MicrosoftIdentity;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var port = 5310;
        foreach (var arg in args)
            if (arg.StartsWith("--port=", StringComparison.Ordinal))
                port = int.Parse(arg["--port=".Length..]);

        await using var app = await MicrosoftIdentityStandIn.StartAsync(port);
        Console.WriteLine($"Microsoft identity, Graph and ADFS stand-in listening on {MicrosoftIdentityStandIn.Address(app)}");
        await app.WaitForShutdownAsync();
    }
}
