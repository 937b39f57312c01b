/*
 * Exercises editing achievements through the item endpoints. Each test builds an achievement,
 * either from the default template or with CreateAchievementAsync, then changes it through update,
 * confirm, review status, review values or apply. It then reads the achievement back with get to
 * see what was stored. Titles come from JobApi.Unique so each test names its own achievements.
 */
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class AchievementEditTests
{
    private readonly AttainApiFactory _factory;

    public AchievementEditTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task An_edited_achievement_reads_back_with_its_new_title()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var created = await client.CreateAchievementAsync(JobApi.Unique("Draft outcome"));
        var id = (int)created["id"];
        // The whole stored object is fetched and posted back with only the title changed, so
        // update receives every other field as it was.
        var achievement = await client.GetResultAsync($"/api/v7/achitem/get/{id}");
        var title = JobApi.Unique("Edited outcome");
        achievement["title"] = title;

        await client.PostResultAsync("/api/v7/achitem/update", achievement);

        Assert.Equal(title, (string)(await client.GetResultAsync($"/api/v7/achitem/get/{id}"))["title"]);
    }

    [Fact]
    public async Task Reordered_deliverables_keep_their_new_order_after_an_update()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achievement = await client.GetResultAsync("/api/v7/achitem/default");
        achievement["title"] = JobApi.Unique("Ordered outcome");
        achievement["deliverables"][0]["description"] = "First step";
        // The default template brings one deliverable. The first is described and a second is
        // added with its own uniqueId, so create stores two.
        achievement["deliverables"].AsArray().Add(new JsonObject { ["description"] = "Second step", ["conjunction"] = 1, ["uniqueId"] = Guid.NewGuid() });
        var id = (int)(await client.PostResultAsync("/api/v7/achitem/create", achievement))["id"];
        var stored = await client.GetResultAsync($"/api/v7/achitem/get/{id}");
        // DeepClone is needed because a JsonNode can belong to only one parent. The clones are
        // reversed so the second step is posted first.
        var deliverables = stored["deliverables"].AsArray().Select(d => d.DeepClone()).Reverse().ToArray();
        stored["deliverables"] = new JsonArray(deliverables);

        await client.PostResultAsync("/api/v7/achitem/update", stored);

        var read = (await client.GetResultAsync($"/api/v7/achitem/get/{id}"))["deliverables"].AsArray();
        // Order follows the position in the posted array: after reversing, the second step sits at
        // index 0 and the first at index 1.
        Assert.Equal(1, (int)read.Single(d => (string)d["description"] == "First step")["order"]);
        Assert.Equal(0, (int)read.Single(d => (string)d["description"] == "Second step")["order"]);
    }

    [Fact]
    public async Task A_new_deliverable_answers_with_the_id_it_is_stored_under()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achievement = await client.GetResultAsync("/api/v7/achitem/default");
        achievement["title"] = JobApi.Unique("Delivered outcome");
        achievement["deliverables"][0]["description"] = "First step";

        var created = await client.PostResultAsync("/api/v7/achitem/create", achievement);

        var stored = await client.GetResultAsync($"/api/v7/achitem/get/{(int)created["id"]}");
        // The id in the create answer must equal the one get reports, and Assert.Single fails
        // unless each side holds exactly one deliverable.
        Assert.Equal((int)Assert.Single(stored["deliverables"].AsArray())["id"], (int)Assert.Single(created["deliverables"].AsArray())["id"]);
    }

    [Fact]
    public async Task Confirming_and_setting_a_review_status_show_on_the_achievement_and_an_unknown_review_status_is_refused()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var id = (int)(await client.CreateAchievementAsync(JobApi.Unique("Reviewed outcome")))["id"];

        Assert.True((bool)await client.GetResultAsync($"/api/v7/achitem/confirm/{id}?confirmed=false"));
        var review = await client.GetResultAsync($"/api/v7/achitem/updatereviewstatus?achId={id}&rStatusId=20");
        // CallAsync is used for the unknown status id so the 500 and its message can be read
        // instead of failing the call.
        var unknown = await client.CallAsync(HttpMethod.Get, $"/api/v7/achitem/updatereviewstatus?achId={id}&rStatusId=999999");

        var achievement = await client.GetResultAsync($"/api/v7/achitem/get/{id}");
        Assert.True((bool)achievement["confirm"]);
        Assert.Equal("On Track", (string)review["title"]);
        Assert.Equal(20, (int)achievement["reviewStatus"]["id"]);
        Assert.Equal(500, unknown.Status);
        Assert.Equal("Review status #999999 not found.", (string)unknown.Body["message"]);
    }

    [Fact]
    public async Task Planning_values_saved_on_an_achievement_feed_the_reusable_values_and_apply_the_priority()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var id = (int)(await client.CreateAchievementAsync(JobApi.Unique("Planned outcome")))["id"];
        // A reusable review field is created first, since its id, internalRef and title have to be
        // named in the values posted below.
        var field = await client.PostResultAsync("/api/v7/review/create", new { title = JobApi.Unique("Budget"), type = 1, reusable = true, order = 5 });
        var value = JobApi.Unique("Large");

        // Two values are posted, one for the fixed priority field and one for the new field. apply
        // with field=static-priority then copies the priority value "3" onto the achievement,
        // which is read as priority 3.
        await client.PostResultAsync($"/api/v7/achitem/review/{id}", new object[]
        {
            new { id = 1001, internalRef = "static-priority", title = "Priority", type = 2, value = "3" },
            new { id = (int)field["id"], internalRef = (string)field["internalRef"], title = (string)field["title"], type = 1, value },
        });
        var applied = await client.GetResultAsync($"/api/v7/achitem/apply/{id}?field=static-priority");

        // Saving a value of a reusable field makes it appear among that field's values;
        // Assert.Single fails if it is missing or duplicated.
        var reusable = (await client.GetResultAsync($"/api/v7/review/values?id={(int)field["id"]}")).AsArray();
        Assert.Equal(value, (string)Assert.Single(reusable)["value"]);
        Assert.Equal(3, (int)applied["priority"]);
        Assert.Equal((string)field["internalRef"], (string)Assert.Single(applied["review"].AsArray())["internalRef"]);
    }

    [Fact]
    public async Task An_achievement_updated_without_sticky_notes_or_indicators_saves_its_new_title()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var id = (int)(await client.CreateAchievementAsync(JobApi.Unique("Bare outcome")))["id"];
        var achievement = await client.GetResultAsync($"/api/v7/achitem/get/{id}");
        var title = JobApi.Unique("Bare outcome edited");
        achievement["title"] = title;
        // Null sticky notes and indicators check that update accepts them absent and still saves
        // the title.
        achievement["stickyNotes"] = null;
        achievement["indicators"] = null;

        await client.PostResultAsync("/api/v7/achitem/update", achievement);

        Assert.Equal(title, (string)(await client.GetResultAsync($"/api/v7/achitem/get/{id}"))["title"]);
    }

    [Fact]
    public async Task Applying_a_review_field_to_an_achievement_without_review_values_keeps_the_achievement()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var id = (int)(await client.CreateAchievementAsync(JobApi.Unique("Unreviewed outcome")))["id"];

        // No review values were ever saved, so apply has nothing to copy; the test only needs the
        // same achievement back.
        var applied = await client.GetResultAsync($"/api/v7/achitem/apply/{id}?field=static-priority");

        Assert.Equal(id, (int)applied["id"]);
    }
}
