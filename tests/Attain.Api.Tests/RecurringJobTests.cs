/*
 * Drives the system jobs through /api/a7/jobs as the administrator. The tests switch settings on,
 * schedule and activate a job, trigger a run, and then poll a route or the log database until the
 * job's effect appears. FindJobAsync looks a job up by its internal reference in the job list to
 * get its id. The three tests cover provisioning a SCIM user, scheduling the summary report when
 * its setting is saved, and sending a held communication.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Attain.Storage.Logging;
using Attain.Storage.Logging.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Tests;

/// <summary>
/// The system jobs of /api/a7/jobs (no Redis here: the remote cache is kept in memory, and Hangfire runs its
/// in-memory server in the test host). A job is switched on, scheduled and run as the administrator does it, and its
/// work is read back through the routes.
/// </summary>
[Collection(ProgramCollection.Name)]
public class RecurringJobTests
{
    private readonly AttainApiFactory _factory;

    public RecurringJobTests(AttainApiFactory factory) => _factory = factory;

    /// <summary>
    /// First throws if no listed job has this reference, which fails the calling test at once.
    /// </summary>
    private static async Task<JsonNode> FindJobAsync(HttpClient administrator, string internalRef)
        => (await administrator.GetResultAsync("/api/a7/jobs/list")).AsArray().First(j => (string)j["internalRef"] == internalRef);

    [Fact]
    public async Task The_user_administration_job_is_switched_on_scheduled_and_run_and_provisions_the_scim_users()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();
        var jobs = (await administrator.GetResultAsync("/api/a7/jobs/list")).AsArray();
        // Every listed job must already have a stored row, meaning a positive id, before any job
        // is used.
        Assert.All(jobs, j => Assert.True((int)j["id"] > 0, $"{j["internalRef"]} has no row"));

        // The SCIM module and automatic user administration by SCIM are switched on before the
        // SCIM client posts its user.
        await SystemSettings.SetAsync(administrator, "ref*scim-module-enabled", "true");
        await SystemSettings.SetAsync(administrator, "etl*enable", "true");
        await SystemSettings.SetAsync(administrator, "etl*auto-user-admin-method", "SCIM");
        using var scim = _factory.CreateClient();
        // The SCIM client authenticates with the token held in a system setting, not with a
        // signed-in account.
        scim.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await SystemSettings.GetAsync(administrator, "ref*scim-module-token"));
        var created = await scim.PostAsync("/scim/v2/Users", new StringContent("""
            {"schemas":["urn:ietf:params:scim:schemas:core:2.0:User"],"externalId":"ext-ruth-okafor","userName":"ruth.okafor@scim.example","active":true,
             "name":{"givenName":"Ruth","familyName":"Okafor"},"emails":[{"value":"ruth.okafor@scim.example","type":"work","primary":true}]}
            """, Encoding.UTF8, "application/scim+json"));
        Assert.Equal(201, (int)created.StatusCode);

        var id = (int)(await FindJobAsync(administrator, "job*auto-user-admin"))["id"];
        // The schedule is set before the job is activated. The cron expression fires once a year.
        await administrator.PostResultAsync($"/api/a7/jobs/{id}/schedule", new { schedule = "0 0 1 1 *" });
        var active = await administrator.PostResultAsync($"/api/a7/jobs/{id}/active?active=true", null);
        var run = await administrator.PostResultAsync($"/api/a7/jobs/{id}/run", null);

        Assert.True((bool)active["scheduled"]);
        Assert.Equal("0 0 1 1 *", (string)active["schedule"]);
        Assert.False(string.IsNullOrEmpty((string)run["backgroundJobId"]));
        var accounts = "";
        // The run goes to the background, so the list of active accounts is polled every half
        // second. After up to 60 tries, about 30 seconds, the assertion below takes over.
        for (var waited = 0; waited < 60 && !accounts.Contains("\"title\":\"Ruth Okafor\""); waited++)
        {
            await Task.Delay(500);
            accounts = await administrator.GetStringAsync("/api/v7/inditem/list/activeaccounts");
        }
        Assert.Contains("\"title\":\"Ruth Okafor\"", accounts);
    }

    [Fact]
    public async Task Saving_the_weekly_emails_setting_schedules_the_summary_report_job()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();

        // Saving this setting is expected to activate the summary report job and schedule it with
        // the same cron text.
        await SystemSettings.SetAsync(administrator, "job*weekly-emails", "0 0 1 1 *");

        var job = await FindJobAsync(administrator, "job*ach-summary-report");
        Assert.True((bool)job["active"]);
        Assert.True((bool)job["scheduled"]);
        Assert.Equal("0 0 1 1 *", (string)job["schedule"]);
    }

    [Fact]
    public async Task A_communication_scheduled_by_the_account_is_sent_by_the_scheduled_communication_job()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();
        var login = $"{Guid.NewGuid():N}@schedule.example";
        var indId = (int)(await administrator.CreateIndividualAsync("Sami", "Schedule", login, "Xy7!kLm9#pQr2w"))["id"];
        using var account = _factory.CreateClient();
        var signedIn = await account.PostAsJsonAsync("/api/v1.2/SignIn", new { username = login, password = "Xy7!kLm9#pQr2w" });
        account.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)JsonNode.Parse(await signedIn.Content.ReadAsStringAsync())["result"]["token"]);
        // the digest's e-mail (rule 4, action 1) on the schedule "Immediately": kept for the job, not sent at once
        await account.PostResultAsync("/api/communication/v7/setting/save", new { scope = 3, ruleId = 4, actionId = 1, scheduleId = 1, timeframeId = 1 });
        // Raising the weekly e-mail event for the individual makes the mail that the saved setting
        // holds for the job.
        await administrator.PostAsync($"/api/v7/event/email/weekly/{indId}", null);

        var id = (int)(await FindJobAsync(administrator, "job*communication-actions-scheduled-execute"))["id"];
        var sent = false;
        // Each pass runs the job, waits half a second and looks in the API log for the mail
        // composed for this login. Up to 20 passes are made before the assertion.
        for (var run = 0; run < 20 && !sent; run++)
        {
            await administrator.PostResultAsync($"/api/a7/jobs/{id}/run", null);
            await Task.Delay(500);
            using var scope = _factory.Services.CreateScope();
            sent = scope.ServiceProvider.GetRequiredService<LogsDbContext>().Set<SYSApiLog>()
                .Any(l => l.Message.StartsWith("Requested to send email") && l.Message.Contains($"to='{login}'"));
        }
        Assert.True(sent);
    }
}
