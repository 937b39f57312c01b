/*
 * Covers behaviour that rests on the request context and the log writer in the shared program.
 * Signed-in tests post telemetry or make a call, then find it in the usage lists. Anonymous tests
 * call the test sign-in, demo and chat-notification routes. Account tests change auth settings
 * through AuthSettingAsync and SetAuthSettingAsync and restore them in finally blocks, so later
 * tests see the defaults. Mails are checked with MailSubjectsAsync, which polls the log database,
 * because the rule actions that compose them run on the job queue.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Attain.Storage;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Attain.Storage.Logging.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Tests;

/// <summary>
/// What rests on the request context and the log writer: telemetry and logs of signed-in calls (J43, J46), the alert
/// pipeline (J48), answers to anonymous requests (J06, J96, J78), lock-outs after wrong passwords (J01, J39), the
/// multi-factor sign-in (J03) and the password reset mails (J04). Mail is not sent here (the site's e-mail notifications are off): the send-email action
/// logs each mail it composes ("Requested to send email ... to='...', sub='...'") before it ends as EmailOff.
/// </summary>
[Collection(ProgramCollection.Name)]
public class RequestContextTests
{
    private readonly AttainApiFactory _factory;

    public RequestContextTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task Frontend_telemetry_of_a_signed_in_client_is_stored_and_shown_in_the_web_usage_list()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        // A fresh component name keeps this test's rows apart from the other rows in the shared
        // usage store.
        var component = $"Telemetry{Guid.NewGuid():N}UI";

        Assert.Equal(200, (await client.CallAsync(HttpMethod.Post, "/api/v7/usage/log", new { level = "Info", message = component })).Status);
        Assert.Equal(200, (await client.CallAsync(HttpMethod.Post, "/api/v7/usage/trace", new { layer = 2, component, method = "Open", performance = "00:00:00.100" })).Status);
        // The batch route carries its usage rows in a list under one batch id. Its Close row and
        // the trace's Open row are the two rows expected under this component.
        Assert.Equal(200, (await client.CallAsync(HttpMethod.Post, "/api/v7/usage/batch", new { batchId = component, usage = new[] { new { layer = 2, component, method = "Close", performance = "00:00:00.050" } } })).Status);

        var listed = await client.PostResultAsync("/api/a7/usage/web/list", new { skip = 0, take = 50 });
        var ours = listed["items"].AsArray().Where(i => (string)i["component"] == component).ToList();
        // Order sorts the methods, so the check does not depend on the list's order.
        Assert.Equal(new[] { "Close", "Open" }, ours.Select(i => (string)i["method"]).Order());
        Assert.All(ours, i => Assert.Equal("admin", (string)i["accountName"]));
    }

    [Fact]
    public async Task A_signed_in_call_is_logged_under_its_account_in_the_usage_list()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // The route casing here differs from other routes. The usage row is expected under
        // component Account and method Context.
        Assert.Equal(200, (int)(await client.GetAsync("/api/v7/Account/context")).StatusCode);

        var usage = await client.PostResultAsync("/api/a7/usage/list", new { skip = 0, take = 50 });
        Assert.Contains(usage["items"].AsArray(), i => (string)i["component"] == "Account" && (string)i["method"] == "Context" && (string)i["accountName"] == "admin");
    }

    [Fact]
    public async Task A_test_performance_alert_and_a_test_error_alert_are_dispatched()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // If an alert is not dispatched, its reason field becomes the assertion's failure message.
        var performance = await client.PostResultAsync("/api/a7/alerts/test/performance?bypassThrottle=true", null);
        var error = await client.PostResultAsync("/api/a7/alerts/test/error?bypassThrottle=true", null);

        Assert.True((bool)performance["dispatched"], (string)performance["reason"]);
        Assert.True((bool)error["dispatched"], (string)error["reason"]);
    }

    [Fact]
    public async Task The_anonymous_test_sign_in_answers_its_token_without_the_accounts_parts()
    {
        using var client = _factory.CreateClient();

        // The test sign-in takes placeholder credentials. It must still answer a token, but with
        // no features or account settings next to the result.
        var (status, body) = await client.CallAsync(HttpMethod.Post, "/api/v1.2/SignIn/test", new { username = "string", password = "string" });

        Assert.Equal(200, status);
        Assert.False(string.IsNullOrEmpty((string)body["result"]["token"]));
        Assert.Null(body["features"]);
        Assert.Null(body["accountSettings"]);
    }

    [Fact]
    public async Task The_demo_forecast_answers_an_anonymous_request()
    {
        using var client = _factory.CreateClient();

        var forecast = await client.GetResultAsync("/api/v7/WeatherForecast");

        Assert.Equal(5, forecast.AsArray().Count);
    }

    [Fact]
    public async Task A_graph_chat_notification_is_acknowledged()
    {
        using var client = _factory.CreateClient();

        // An empty value list makes a notification with no events, and the answer's status must
        // still be OK.
        var answer = await client.PostResultAsync("/api/messaging/v7/teams/ChatEvents", new { value = Array.Empty<object>() });

        Assert.Equal("OK", (string)answer["status"]);
    }

    [Fact]
    public async Task The_configured_number_of_wrong_passwords_locks_an_account_until_it_is_unlocked()
    {
        using var admin = await _factory.CreateAdministratorClientAsync();
        using var client = _factory.CreateClient();
        var login = $"lock-{Guid.NewGuid():N}@lock.example";
        await admin.CreateIndividualAsync("Lena", "Lock", login, "Right-Passw0rd!");
        // The limit is read from the current setting, so the loop makes exactly as many wrong
        // attempts as the lock allows.
        var limit = int.Parse((string)(await AuthSettingAsync(admin, "acc*failed-signin-attempts-limit"))["value"]);
        // Enforcement is switched on only for this test and switched off again in finally, so
        // other tests on the shared program are not locked out.
        await SetAuthSettingAsync(admin, "acc*enforce-failed-signin-limit", "true");
        try
        {
            for (var attempt = 0; attempt < limit; attempt++)
                Assert.Contains("The password is incorrect", (await SignInAsync(client, login, "Wrong-Passw0rd!")).Body.ToJsonString());

            // The right password is refused after the limit, which shows that the lock blocks the
            // sign-in and the password does not.
            Assert.Contains("locked out", (await SignInAsync(client, login, "Right-Passw0rd!")).Body.ToJsonString());
            // The locked account's id for the unlock route is found in the auth accounts list by
            // its login.
            var lockedOut = (await admin.GetResultAsync("/api/v7/settings/accounts/auth")).AsArray().Single(a => (string)a["accName"] == login);

            await admin.GetResultAsync($"/api/v7/settings/accounts/{(int)lockedOut["accId"]}/unlock");

            Assert.Equal(200, (await SignInAsync(client, login, "Right-Passw0rd!")).Status);
        }
        finally
        {
            await SetAuthSettingAsync(admin, "acc*enforce-failed-signin-limit", "false");
        }
    }

    [Fact]
    public async Task A_password_reset_sends_one_mail_and_a_confirmation_after_the_new_password_is_set()
    {
        using var admin = await _factory.CreateAdministratorClientAsync();
        using var client = _factory.CreateClient();
        var login = $"reset-{Guid.NewGuid():N}@reset.example";
        await admin.CreateIndividualAsync("Rita", "Reset", login, "First-Passw0rd!");

        // The reset request carries the e-mail in the query. The reset token is then read straight
        // from the database, since mail is not sent here.
        var requested = await client.CallAsync(HttpMethod.Post, $"/api/v7/account/reset?email={login}");
        Assert.Equal(200, requested.Status);
        string token;
        using (var db = _factory.Services.GetRequiredService<IDbContextFactory<AttainDbContext>>().CreateDbContext())
            token = db.Set<SYSPasswordReset>().Where(r => r.Account.Login == login).Select(r => r.Guid).Single();
        var changed = await client.CallAsync(HttpMethod.Post, "/api/v7/account/access",
            new { email = login, newPassword = "Second-Passw0rd!", confirmPassword = "Second-Passw0rd!", guid = token, useEmail = true });
        Assert.Equal(204, changed.Status);

        using (var db = _factory.Services.GetRequiredService<IDbContextFactory<AttainDbContext>>().CreateDbContext())
        {
            // This collects each rule fired for an event whose data mentions the login. Exactly
            // one request rule and one confirmation rule are expected.
            var ruleEvents = db.Set<SYSEventToRule>().Where(r => r.Event.EventData.Contains(login)).Select(r => r.Rule.EventType.InternalRef).ToList();
            Assert.Equal(new[] { "password-reset-confirmation", "password-reset-requested" }, ruleEvents.Order());
        }
        // Two mails must be composed for this login, checked by their subjects in the API log.
        Assert.Equal(new[] { "SP Attain Password Reset Confirmation", "SP Attain Password Reset Request" }, await MailSubjectsAsync(login, 2));
    }

    [Fact]
    public async Task With_multi_factor_authentication_on_the_authenticator_code_completes_the_sign_in()
    {
        using var admin = await _factory.CreateAdministratorClientAsync();
        using var client = _factory.CreateClient();
        var login = $"mfa-{Guid.NewGuid():N}@mfa.example";
        await admin.CreateIndividualAsync("Mona", "Mfa", login, "Right-Passw0rd!");
        // Multi-factor sign-in is switched on for this test only and off again in finally.
        await SetAuthSettingAsync(admin, "auth*mfa-enabled", "true");
        try
        {
            using var signIn = await client.PostAsync("/api/v7/account/signin", JsonContent.Create(new { accName = login, accPassword = "Right-Passw0rd!" }));
            // With it on, sign-in answers require2fa along with an Authorization header. The
            // client adopts that header for the MFA routes below.
            Assert.Contains("require2fa", await signIn.Content.ReadAsStringAsync());
            client.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse(signIn.Headers.GetValues("Authorization").Single());
            Assert.Equal("image/png", (await client.GetAsync("/api/v7/account/mfa/qrcode")).Content.Headers.ContentType.MediaType);
            string secret;
            using (var db = _factory.Services.GetRequiredService<IDbContextFactory<AttainDbContext>>().CreateDbContext())
                secret = db.Set<CORAccount>().Where(a => a.Login == login).Select(a => a.MfaSecret).Single();

            // The mail route answers 204. The single mail it composes is checked at the end of the
            // test.
            Assert.Equal(204, (int)(await client.GetAsync("/api/v7/account/mfa/amail")).StatusCode);
            var wrong = await client.CallAsync(HttpMethod.Post, "/api/v7/account/mfa/verify?code=000000");
            // OtpNet computes the current time-based code from the base32 secret, the same value
            // an authenticator app would show.
            var right = await client.CallAsync(HttpMethod.Post, $"/api/v7/account/mfa/verify?code={new OtpNet.Totp(OtpNet.Base32Encoding.ToBytes(secret)).ComputeTotp()}");

            Assert.False((bool)wrong.Body["success"]);
            Assert.True((bool)right.Body["success"]);
            Assert.Equal(login, (string)right.Body["result"]["accName"]);
            Assert.EndsWith("is your SP Attain authentication code", Assert.Single(await MailSubjectsAsync($"Mona Mfa <{login}>", 1)));
        }
        finally
        {
            await SetAuthSettingAsync(admin, "auth*mfa-enabled", "false");
        }
    }

    /// <summary>
    /// Signs in through the v7 account route and answers the status and the parsed body.
    /// </summary>
    private static Task<(int Status, JsonNode Body)> SignInAsync(HttpClient client, string login, string password) =>
        client.CallAsync(HttpMethod.Post, "/api/v7/account/signin", new { accName = login, accPassword = password });

    /// <summary>
    /// The auth settings come back as an object whose properties hold arrays of settings. All the
    /// arrays are flattened, and the first setting with the reference is taken.
    /// </summary>
    private static async Task<JsonNode> AuthSettingAsync(HttpClient administrator, string internalRef) =>
        (await administrator.GetResultAsync("/api/v7/settings/auth")).AsObject().Select(p => p.Value).OfType<JsonArray>()
            .SelectMany(a => a).First(s => (string)s["internalRef"] == internalRef);

    private static async Task SetAuthSettingAsync(HttpClient administrator, string internalRef, string value)
    {
        var setting = await AuthSettingAsync(administrator, internalRef);
        // The setting is saved through the system settings route by its id and reference.
        await administrator.PostResultAsync("/api/v7/settings/system", new { id = (int)setting["id"], internalRef, value });
    }

    /// <summary>The subjects of the mails composed for the recipient, once the rule actions (run on the job queue) made them.</summary>
    private async Task<string[]> MailSubjectsAsync(string recipient, int expected)
    {
        // Polls every 100 ms. After 100 waits, about 10 seconds, it returns whatever it has found,
        // and the caller's assertion then reports the shortfall.
        for (var wait = 0; ; wait++)
        {
            using var scope = _factory.Services.CreateScope();
            var subjects = scope.ServiceProvider.GetRequiredService<LogsDbContext>().Set<SYSApiLog>()
                .Where(l => l.Message.StartsWith("Requested to send email") && l.Message.Contains($"to='{recipient}'"))
                .Select(l => l.Message).ToList()
                .Select(m => Regex.Match(m, "sub='([^']*)'").Groups[1].Value).Order().ToArray();
            if (subjects.Length >= expected || wait == 100)
                return subjects;
            await Task.Delay(100);
        }
    }
}
