using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

[assembly: WebApplicationFactoryContentRoot("Attain.Api, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "../../Attain.Api", "appsettings.json", "1")]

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

    private Task<string> _administratorToken;

    /// <summary>
    /// The seeded administrator's token, from one sign-in through <c>POST /api/v1.2/SignIn</c> with the temporary
    /// password.
    /// </summary>
    public Task<string> AdministratorTokenAsync() => _administratorToken ??= SignInAdministratorAsync();

    public async Task<HttpClient> CreateAdministratorClientAsync()
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await AdministratorTokenAsync());
        return client;
    }

    private async Task<string> SignInAdministratorAsync()
    {
        using var client = CreateClient();
        var response = await client.PostAsJsonAsync("/api/v1.2/SignIn", new { username = "admin", password = TemporaryPassword });
        var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        return body.GetProperty("result").GetProperty("token").GetString();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Production");
}
