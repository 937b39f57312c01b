using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

[assembly: WebApplicationFactoryContentRoot("Attain.Api, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "../../017_AttainApi", "appsettings.json", "1")]

namespace Attain.Api.Tests;

/// <summary>
/// Starts the program through its own Program.Main and AttainCore, with a fresh data folder and
/// signing key for each factory. The console is copied so that the administrator's temporary password,
/// printed once when the boot seeds the account, can be read.
/// </summary>
public class AttainApiFactory : WebApplicationFactory<Program>
{
    public string DataFolder { get; } = Directory.CreateTempSubdirectory("attain-test-").FullName;

    private readonly StringWriter _console = new();

    public string TemporaryPassword =>
        Regex.Match(_console.ToString(), "the temporary password '([^']+)'").Groups[1].Value;

    public AttainApiFactory()
    {
        Console.SetOut(TextWriter.Synchronized(_console));
        Environment.SetEnvironmentVariable("Attain__Authentication__JwtKey", Convert.ToHexString(RandomNumberGenerator.GetBytes(32)));
        Environment.SetEnvironmentVariable("ATTAIN_SQLITE_DIR", DataFolder);
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Production");
}
