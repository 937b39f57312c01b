using System.Security.Cryptography;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

[assembly: WebApplicationFactoryContentRoot("Attain.Api, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "../../017_AttainApi", "appsettings.json", "1")]

namespace Attain.Api.Tests;

/// <summary>
/// Starts the program through its own Program.Main and AttainCore, with a fresh data folder and
/// signing key for each factory.
/// </summary>
public class AttainApiFactory : WebApplicationFactory<Program>
{
    public string DataFolder { get; } = Directory.CreateTempSubdirectory("attain-test-").FullName;

    public AttainApiFactory()
    {
        Environment.SetEnvironmentVariable("Attain__Authentication__JwtKey", Convert.ToHexString(RandomNumberGenerator.GetBytes(32)));
        Environment.SetEnvironmentVariable("ATTAIN_SQLITE_DIR", DataFolder);
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Production");
}
