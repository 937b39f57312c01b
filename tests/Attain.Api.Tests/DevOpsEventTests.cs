namespace Attain.Api.Tests;

/// <summary>The Azure DevOps event webhook (J71): it answers the event it was sent, and refuses a body that is no JSON.</summary>
[Collection(ProgramCollection.Name)]
public class DevOpsEventTests
{
    private readonly AttainApiFactory _factory;

    public DevOpsEventTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_posted_event_is_answered_and_a_body_that_is_no_json_is_refused()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        var echoed = await client.PostResultAsync("/api/hub/v7/devopsevent/update", new { eventType = "workitem.updated", resource = new { id = 42 } });
        var refused = await client.PostAsync("/api/hub/v7/devopsevent/update", new StringContent("{bad", System.Text.Encoding.UTF8, "application/json"));

        Assert.Equal(("workitem.updated", 42), ((string)echoed["eventType"], (int)echoed["resource"]["id"]));
        Assert.Equal(400, (int)refused.StatusCode);
    }
}
