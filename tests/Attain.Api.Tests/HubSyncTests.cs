/*
 * Runs the hub's ServiceNow and Azure DevOps integrations against a web app hosted inside the test
 * that answers both services' routes. The tests create and change that app's projects, iterations
 * and team settings through its own HTTP routes. Each test links an achievement to a project or
 * sprint through the hub routes and changes the source. It then looks for the change through a
 * sync call, the object's history, or the hub sync job started from the jobs screen. Because that
 * job runs in the background, the job tests poll until the change shows.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Attain.Stubs.ServiceNowDevOps;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Attain.Api.Tests;

/// <summary>
/// Hub objects kept in step with ServiceNow (J69 update and sync, J70 actions, J92 the hub sync job) and Azure DevOps.
/// The ServiceNow and DevOps instance is the stand-in of stubs/ServiceNowDevOps, hosted here, that
/// Integrations:ServiceNow:BaseUrl and Integrations:DevOps:BaseUrl point at for the test's duration; its projects and
/// iterations are made and changed through its own routes.
/// </summary>
[Collection(ProgramCollection.Name)]
public class HubSyncTests : IAsyncLifetime
{
    private readonly AttainApiFactory _factory;
    /// <summary>
    /// _serviceNow is the hosted app, and _serviceNowClient talks to it directly, not through the
    /// program, to make and change source data.
    /// </summary>
    private WebApplication _serviceNow;
    private HttpClient _serviceNowClient;

    public HubSyncTests(AttainApiFactory factory) => _factory = factory;

    /// <summary>
    /// Read from the running program on each use, so the keys written here change the URLs that the
    /// program's integrations call.
    /// </summary>
    private IConfiguration Configuration => _factory.Services.GetRequiredService<IHostApplicationBuilder>().Configuration;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts its own app. Both base URLs
    /// point at that app, and the DevOps organization is set for the sprint URLs.
    /// </summary>
    public async Task InitializeAsync()
    {
        _serviceNow = await ServiceNowDevOpsStandIn.StartAsync(0);
        _serviceNowClient = new HttpClient { BaseAddress = new Uri(ServiceNowDevOpsStandIn.Address(_serviceNow)) };
        Configuration["Integrations:ServiceNow:BaseUrl"] = ServiceNowDevOpsStandIn.Address(_serviceNow);
        Configuration["Integrations:DevOps:BaseUrl"] = ServiceNowDevOpsStandIn.Address(_serviceNow);
        Configuration["Integrations:DevOps:Organization"] = "acme";
    }

    /// <summary>
    /// Clears the three keys before stopping the app, so later tests in the shared program do not
    /// call an address that is gone.
    /// </summary>
    public async Task DisposeAsync()
    {
        Configuration["Integrations:ServiceNow:BaseUrl"] = null;
        Configuration["Integrations:DevOps:BaseUrl"] = null;
        Configuration["Integrations:DevOps:Organization"] = null;
        _serviceNowClient.Dispose();
        await _serviceNow.DisposeAsync();
    }

    /// <summary>A project made at the ServiceNow stand-in; answers its sys_id.</summary>
    private async Task<string> CreateProjectAsync(string title)
    {
        // The answered sys_id goes into the sysparm_projid query of ProjectUrl, which is how a hub
        // link names the project.
        var response = await _serviceNowClient.PostAsJsonAsync("api/now/table/pm_project", new { short_description = title, status = "green" });
        return (string)JsonNode.Parse(await response.Content.ReadAsStringAsync())["result"]["sys_id"];
    }

    private async Task ChangeProjectAsync(string sysId, object fields) =>
        (await _serviceNowClient.PatchAsJsonAsync($"api/now/table/pm_project/{sysId}", fields)).EnsureSuccessStatusCode();

    private static string ProjectUrl(string sysId) => $"https://acme.service-now.com/pm_project.do?sysparm_projid={sysId}";

    /// <summary>An achievement with the project of the given title linked to it; answers both IDs and the project's sys_id.</summary>
    private async Task<(int AchId, int Id, string SysId)> LinkProjectAsync(HttpClient client, string title)
    {
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique(title)))["id"];
        var sysId = await CreateProjectAsync(title);
        // Create reads the project from the app through its URL, so the project must already exist
        // when this call is made.
        var created = await client.PostResultAsync("/api/hub/v7/object/Create", new { sourceRef = "ServiceNowProjects", achId, url = ProjectUrl(sysId) });
        return (achId, (int)created["id"], sysId);
    }

    [Fact]
    public async Task An_update_stores_the_other_project_and_a_sync_shows_a_change_made_in_ServiceNow()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var (achId, id, _) = await LinkProjectAsync(client, "Pave the yard");
        var otherSysId = await CreateProjectAsync("Pave the yard and the drive");

        // Update with the other project's URL replaces the stored link, so the title and URL now
        // come from the second project.
        var updated = await client.PostResultAsync("/api/hub/v7/object/Update", new { id, sourceRef = "ServiceNowProjects", achId, url = ProjectUrl(otherSysId) });
        Assert.Equal("Pave the yard and the drive", (string)updated["title"]);
        var stored = await client.GetResultAsync($"/api/hub/v7/object/Get?id={id}&sourceRef=ServiceNowProjects&achId={achId}");
        Assert.Equal(ProjectUrl(otherSysId), (string)stored["url"]);

        // The status is changed at the source only. The sync call must report it as a single
        // change with display values, Green to Red, and the same change must land in the history.
        await ChangeProjectAsync(otherSysId, new { status = "red" });
        var synchronized = await client.GetResultAsync($"/api/hub/v7/object/sync/{id}?sourceRef=ServiceNowProjects");
        var change = Assert.Single(synchronized["changes"].AsArray());
        Assert.Equal(("Status", "Green", "Red"), ((string)change["fieldName"], (string)change["oldValue"], (string)change["newValue"]));
        var history = await client.GetResultAsync($"/api/hub/v7/object/history/{id}?sourceRef=ServiceNowProjects");
        Assert.Contains(history.AsArray(), h => (string)h["fieldName"] == "Status" && (string)h["oldValue"] == "Green" && (string)h["newValue"] == "Red");
    }

    [Fact]
    public async Task A_sprint_linked_from_the_board_of_a_team_other_than_the_default_team_is_found()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Ship the release")))["id"];
        // The iteration is made under the Ops project and then assigned to the Platform Team
        // board. The taskboard URL names that team, so the create must find the sprint through
        // that team's iterations rather than the default team's.
        var iteration = JsonNode.Parse(await (await _serviceNowClient.PostAsJsonAsync("acme/Ops/_apis/wit/classificationnodes/iterations",
            new { name = "Sprint 7", attributes = new { startDate = "2026-01-05", finishDate = "2026-01-16" } })).Content.ReadAsStringAsync());
        (await _serviceNowClient.PostAsJsonAsync("acme/Ops/Platform%20Team/_apis/work/teamsettings/iterations", new { id = (string)iteration["identifier"] })).EnsureSuccessStatusCode();

        var created = await client.PostResultAsync("/api/hub/v7/object/Create",
            new { sourceRef = "DevOpsSprints", achId, url = "https://dev.azure.com/acme/Ops/_sprints/taskboard/Platform%20Team/Ops/Sprint%207" });

        Assert.Equal("Sprint 7", (string)created["title"]);
    }

    [Fact]
    public async Task Linking_an_action_that_is_already_linked_answers_the_link()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var (_, id, _) = await LinkProjectAsync(client, "Paint the fence");

        // A second link call for the same action and item must answer JSON identical to the first.
        var first = await client.GetResultAsync($"/api/hub/v7/action/link/1?itemId={id}");
        var again = await client.GetResultAsync($"/api/hub/v7/action/link/1?itemId={id}");

        Assert.Equal(first.ToJsonString(), again.ToJsonString());
    }

    [Fact]
    public async Task The_hub_sync_job_run_from_the_jobs_screen_takes_a_change_made_in_ServiceNow()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var (achId, id, sysId) = await LinkProjectAsync(client, "Fix the roof");
        await ChangeProjectAsync(sysId, new { short_description = "Fix the roof and the gutter" });

        // The job's id is not fixed in the test, so the job is picked from the list by its
        // internalRef.
        var job = (await client.GetResultAsync("/api/a7/jobs/list")).AsArray().Single(j => (string)j["internalRef"] == "job*integrated-systems-sync");
        await client.PostResultAsync($"/api/a7/jobs/{(int)job["id"]}/run", new { });

        string title = null;
        // The title is polled every 200 ms, up to 100 times (about 20 seconds), until the job has
        // taken the new description.
        for (var wait = 0; wait < 100 && title != "Fix the roof and the gutter"; wait++)
        {
            await Task.Delay(200);
            title = (string)(await client.GetResultAsync($"/api/hub/v7/object/Get?id={id}&sourceRef=ServiceNowProjects&achId={achId}"))["title"];
        }
        Assert.Equal("Fix the roof and the gutter", title);
    }

    [Fact]
    public async Task An_action_linked_to_a_project_makes_its_note_when_the_hub_sync_job_takes_the_change()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var (achId, id, sysId) = await LinkProjectAsync(client, "Mend the chimney");
        // Action 2 is linked before the source changes, so the change that the job takes must
        // produce a note on the achievement.
        await client.GetResultAsync($"/api/hub/v7/action/link/2?itemId={id}");
        await ChangeProjectAsync(sysId, new { status = "red" });

        var job = (await client.GetResultAsync("/api/a7/jobs/list")).AsArray().Single(j => (string)j["internalRef"] == "job*integrated-systems-sync");
        await client.PostResultAsync($"/api/a7/jobs/{(int)job["id"]}/run", new { });

        JsonArray notes = [];
        // Polls the achievement's notes until one appears or about 20 seconds pass. Exactly one
        // note must then carry the status text.
        for (var wait = 0; wait < 100 && notes.Count == 0; wait++)
        {
            await Task.Delay(200);
            notes = (await client.GetResultAsync($"/api/v7/coreitem/achnotes/{achId}")).AsArray();
        }
        Assert.Equal("Status of a linked ServiceNow Project has changed to 'Red'.", (string)Assert.Single(notes)["text"]);
    }
}
