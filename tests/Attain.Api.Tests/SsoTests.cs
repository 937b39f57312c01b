/*
 * Runs the program twice as separate processes over one temporary data folder, both pointed at a
 * single MicrosoftIdentityStandIn server. In the ADFS run the test creates an individual whose
 * account carries an identity, signs that identity in through a scripted browser round trip, and
 * stores a Graph photo for the same user principal, which it reads back through the program. The
 * Azure AD run reuses the data and exchanges a token from the token endpoint for a program token.
 * Each token is checked by reading the account context with it.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Attain.Stubs.MicrosoftIdentity;

namespace Attain.Api.Tests;

/// <summary>
/// Single sign-on (J05) and the avatar photo (J07). Single sign-on is chosen at start, so the program is started as the
/// README says, in a process of its own: first with ADFS, where an individual's account gets its identity, then with
/// Azure AD on the same data. The ADFS, Azure AD and Graph stand-in (stubs/MicrosoftIdentity) signs the users in.
/// </summary>
public class SsoTests
{
    [Fact]
    public async Task An_identity_signs_in_through_ADFS_and_Azure_AD_and_shows_its_Graph_photo()
    {
        // Port 0 is passed, and the address read back is the base for every metadata, login, Graph
        // and authority setting below.
        await using var standIn = await MicrosoftIdentityStandIn.StartAsync(0);
        var address = MicrosoftIdentityStandIn.Address(standIn);
        var data = Directory.CreateTempSubdirectory("attain-sso-").FullName;

        // The using block disposes the ADFS process, which kills it before the Azure AD process
        // starts on the same data folder.
        using (var adfs = await ProgramProcess.StartAsync(data, new()
        {
            ["Attain__Authentication__UseAdfs"] = "true",
            ["Attain__Authentication__Adfs__MetadataUrl"] = address + "FederationMetadata/2007-06/FederationMetadata.xml",
            ["Attain__Authentication__Adfs__Realm"] = "urn:attain:tests",
            ["Integrations__SharePoint__ClientId"] = "attain",
            ["Integrations__SharePoint__ClientToken"] = "secret",
            ["Integrations__SharePoint__TenantId"] = "contoso",
            ["Integrations__SharePoint__GraphBaseUrl"] = address + "v1.0/",
            ["Integrations__SharePoint__LoginBaseUrl"] = address,
        }))
        {
            // Starts from the default individual and gives its account a name, a password and the
            // identity that the ADFS sign-in will carry. That identity is how the signed-in user
            // finds this account.
            var admin = await adfs.AdministratorAsync();
            var individual = await admin.GetResultAsync("/api/v7/inditem/default");
            individual["firstName"] = "Ann";
            individual["lastName"] = "Lee";
            individual["linkedAccount"]["accName"] = "ann";
            individual["linkedAccount"]["accPassword"] = "Pass#Word12345!";
            individual["linkedAccount"]["identity"] = "ann@contoso.example";
            var individualId = (int)(await admin.PostResultAsync("/api/v7/inditem/create", individual))["id"];

            // The photo is created on the Graph side for the same user principal name and then
            // fetched through the program by individual id.
            var token = await SignInThroughAdfsAsync(adfs.Client, address, "ann@contoso.example");
            var graph = await GraphAsync(address);
            var user = await (await graph.PostAsJsonAsync("v1.0/users", new { displayName = "Ann Lee", userPrincipalName = "ann@contoso.example" })).Content.ReadFromJsonAsync<JsonObject>();
            await graph.PutAsync($"v1.0/users/{user["id"]}/photo/$value", new ByteArrayContent("a photo"u8.ToArray()) { Headers = { ContentType = new("image/jpeg") } });
            var photo = await admin.GetAsync($"/api/v7/account/photo/{individualId}");
            // An anonymous device call; with single sign-on on, its answer carries an ssoUrl under
            // the ADFS path.
            var wizard = await (await adfs.Client.PostAsJsonAsync("/api/v7/account/uri", new { name = "phone", token = "device-token", deviceType = 1 })).Content.ReadFromJsonAsync<JsonObject>();

            Assert.Equal("ann", (string)(await ContextAsync(adfs.Client, token))["name"]);
            Assert.Equal("a photo", await photo.Content.ReadAsStringAsync());
            Assert.StartsWith(address + "adfs/ls/", (string)wizard["ssoUrl"]);
        }

        // The second process has ADFS off and the Azure AD settings on. It reuses the data folder
        // from the first run, so the account made there still exists.
        using var azureAd = await ProgramProcess.StartAsync(data, new()
        {
            ["Attain__Authentication__UseAdfs"] = "false",
            ["Attain__Authentication__AzureAd__ClientId"] = "attain-spa",
            ["Attain__Authentication__AzureAd__TenantId"] = "contoso",
            ["Attain__Authentication__AzureAd__LoginBaseUrl"] = address,
            ["Attain__Authentication__AzureAd__Authority"] = address + "contoso/v2.0",
        });
        // A password-grant token for the same user principal is sent as the bearer to the exchange
        // route, and the answer's token field is the program's own token.
        var userToken = await TokenAsync(address, new() { ["client_id"] = "attain-spa", ["grant_type"] = "password", ["username"] = "ann@contoso.example" });
        var exchange = new HttpRequestMessage(HttpMethod.Post, "/api/v7/auth/azuread/token") { Headers = { Authorization = new("Bearer", userToken) } };
        var exchanged = await (await azureAd.Client.SendAsync(exchange)).Content.ReadFromJsonAsync<JsonObject>();

        Assert.Equal("ann", (string)(await ContextAsync(azureAd.Client, (string)exchanged["token"]))["name"]);
    }

    /// <summary>
    /// The browser's way through ADFS: the program's challenge, the stand-in's form with the user name, and its signed
    /// answer posted back to the program (with the program's correlation cookie), which redirects with its token.
    /// </summary>
    private static async Task<string> SignInThroughAdfsAsync(HttpClient program, string standIn, string userName)
    {
        var challenge = await program.GetAsync("/api/v7/auth/adfs/login");
        // Only the name=value part of each Set-Cookie header is kept and joined. The client does
        // not keep cookies, so the callback must send them by hand.
        var cookie = string.Join("; ", challenge.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]));
        // The client does not follow redirects, so the challenge's Location is fetched explicitly.
        // Its form fields are collected and the user name is filled in.
        var form = Fields(await program.GetStringAsync(challenge.Headers.Location));
        form["username"] = userName;
        // This absolute URL overrides the client's base address, so the form goes to the identity
        // server.
        var answer = await program.PostAsync(standIn + "adfs/ls/", new FormUrlEncodedContent(form));
        // The answer is another form. Its fields are posted to the program's root path, where the
        // sign-in callback is taken.
        var callback = new HttpRequestMessage(HttpMethod.Post, "/") { Content = new FormUrlEncodedContent(Fields(await answer.Content.ReadAsStringAsync())) };
        callback.Headers.Add("Cookie", cookie);

        var signedIn = await program.SendAsync(callback);
        // The token is the URL-unescaped adfs_token query value in the final redirect's Location.
        return Uri.UnescapeDataString(Regex.Match(signedIn.Headers.Location.OriginalString, "adfs_token=([^&]+)").Groups[1].Value);
    }

    /// <summary>
    /// Matches only markup with name before value and value in double quotes, and decodes HTML
    /// entities in the values. A repeated name makes ToDictionary throw.
    /// </summary>
    private static Dictionary<string, string> Fields(string html) =>
        Regex.Matches(html, "name=\"(\\w+)\" value=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));

    /// <summary>
    /// Posts the form to the token endpoint on a client of its own and returns access_token without
    /// checking the status.
    /// </summary>
    private static async Task<string> TokenAsync(string standIn, Dictionary<string, string> form)
    {
        using var client = new HttpClient();
        var answer = await client.PostAsync(standIn + "contoso/oauth2/v2.0/token", new FormUrlEncodedContent(form));
        return (string)(await answer.Content.ReadFromJsonAsync<JsonObject>())["access_token"];
    }

    /// <summary>
    /// Builds a Graph client on the server's base address, authorized with a client-credentials
    /// token.
    /// </summary>
    private static async Task<HttpClient> GraphAsync(string standIn) => new HttpClient
    {
        BaseAddress = new Uri(standIn),
        DefaultRequestHeaders = { Authorization = new("Bearer", await TokenAsync(standIn, new() { ["client_id"] = "tests", ["client_secret"] = "secret", ["grant_type"] = "client_credentials" })) }
    };

    /// <summary>
    /// The token is set on this one request, so the program client's default headers stay
    /// untouched. The method returns the result object.
    /// </summary>
    private static async Task<JsonNode> ContextAsync(HttpClient program, string token)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "/api/v7/account/context") { Headers = { Authorization = new("Bearer", token) } };
        var answer = await (await program.SendAsync(request)).Content.ReadFromJsonAsync<JsonObject>();
        return answer["result"];
    }

    /// <summary>The program started from its build output in a process of its own, on a free port, with single sign-on on.</summary>
    private sealed class ProgramProcess : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Collects standard output lines so AdministratorAsync can find the temporary password. It
        /// is locked because output events arrive on another thread.
        /// </summary>
        private readonly StringBuilder _console = new();

        public HttpClient Client { get; }

        private ProgramProcess(Process process, int port)
        {
            _process = process;
            // Redirects are off so the ADFS steps can read Location headers, and cookies are off
            // so they are sent by hand.
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
        }

        public static async Task<ProgramProcess> StartAsync(string dataFolder, Dictionary<string, string> settings)
        {
            // Binding a listener to port 0 lets the system pick a free port. The listener is
            // stopped again so the program can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Walks up from the test output folder to the folder that holds Attain.sln, so the
            // working directory can be its Attain.Api project folder.
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "Attain.sln")))
                root = root.Parent;
            var start = new ProcessStartInfo("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "Attain.Api.dll")} --port={port}")
            {
                WorkingDirectory = Path.Combine(root.FullName, "Attain.Api"),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The data folder, a random 32-byte JWT key in hex and the single sign-on switch are
            // set first. The caller's settings are applied afterwards and override them.
            start.Environment["ATTAIN_SQLITE_DIR"] = dataFolder;
            start.Environment["Attain__Authentication__JwtKey"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            start.Environment["Attain__Authentication__SingleSignOn"] = "true";
            foreach (var setting in settings)
                start.Environment[setting.Key] = setting.Value;

            var program = new ProgramProcess(Process.Start(start), port);
            // Only standard output is kept. Standard error is read but not stored.
            program._process.OutputDataReceived += (_, line) => { lock (program._console) program._console.AppendLine(line.Data); };
            program._process.BeginOutputReadLine();
            program._process.BeginErrorReadLine();
            // Polls up to 180 times, a second apart. Any HTTP answer, even an error status, counts
            // as started. A connection failure is retried only while the process runs; once it has
            // exited, the exception passes to the caller.
            for (var waited = 0; waited < 180; waited++)
            {
                try
                {
                    await program.Client.GetAsync("/api/v7/auth/azuread/token");
                    return program;
                }
                catch (HttpRequestException) when (!program._process.HasExited)
                {
                    await Task.Delay(1000);
                }
            }
            // When the attempts run out, the process is killed and a timeout is thrown.
            program.Dispose();
            throw new TimeoutException("The program did not start.");
        }

        /// <summary>A client signed in as the seeded administrator, with the temporary password printed at the first start.</summary>
        public async Task<HttpClient> AdministratorAsync()
        {
            string password;
            // Reads the console under the same lock as the output handler, then signs in on the
            // v1.2 route and builds a new client with the returned token and this program's base
            // address.
            lock (_console)
                password = Regex.Match(_console.ToString(), "the temporary password '([^']+)'").Groups[1].Value;
            var answer = await Client.PostAsJsonAsync("/api/v1.2/SignIn", new { username = "admin", password });
            var token = (string)(await answer.Content.ReadFromJsonAsync<JsonObject>())["result"]["token"];
            return new HttpClient { BaseAddress = Client.BaseAddress, DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };
        }

        /// <summary>
        /// Kills the whole process tree and waits for it to exit, so it is gone before another
        /// process starts over the same data folder.
        /// </summary>
        public void Dispose()
        {
            Client.Dispose();
            _process.Kill(entireProcessTree: true);
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
