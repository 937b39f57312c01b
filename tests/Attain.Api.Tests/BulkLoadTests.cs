/*
 * Posts CSV texts to the load and save routes for individuals and achievements, and judges each
 * upload by the last Server-Sent Event of its answer. Rows mark their depth by which L column is
 * filled. The tests cover parent assignment from those columns, rows that fill no level column, a
 * header that lacks level columns, and notes spread over continuation rows. Saved items are then
 * read back through the item get routes. Individual uploads answer their rows under data.result,
 * achievement uploads under data.model.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

/// <summary>
/// The administrator's bulk loads of individuals and achievements from CSV, answered as Server-Sent Events.
/// </summary>
[Collection(ProgramCollection.Name)]
public class BulkLoadTests
{
    private readonly AttainApiFactory _factory;

    public BulkLoadTests(AttainApiFactory factory) => _factory = factory;

    /// <summary>Posts the CSV and returns the last event of the stream.</summary>
    internal static async Task<JsonNode> PostCsvAsync(HttpClient client, string route, string csv)
    {
        // The CSV travels base64-encoded in the data field of a JSON body, with link naming the
        // upload as a .csv file.
        var response = await client.PostAsJsonAsync(route, new { link = "upload.csv", data = Convert.ToBase64String(Encoding.UTF8.GetBytes(csv)) });
        Assert.Equal("text/event-stream", response.Content.Headers.ContentType?.MediaType);
        // Only lines starting with "data: " carry event payloads, and the last of them is taken as
        // the outcome. A stream with no such line makes events[^1] throw rather than return null.
        var events = (await response.Content.ReadAsStringAsync()).Split('\n').Where(l => l.StartsWith("data: ")).ToList();
        // The range starting at the prefix length cuts "data: " off and leaves just the JSON of
        // that event.
        return JsonNode.Parse(events[^1]["data: ".Length..]);
    }

    [Fact]
    public async Task Saved_individuals_keep_the_hierarchy_of_their_level_columns()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // In individual files an X in a level column sets the row's depth. The X in L2 on the
        // second row makes that person a report of the first row, which the test reads back as a
        // Direct Report link.
        var last = await PostCsvAsync(client, "/api/a7/indadmin/save", """
            L1,L2,FirstName,LastName,PreferredName,Email,Department
            X,,Tara,Bloom,,tara.bloom@bulk.example,HQ
            ,X,Ugo,Marsh,Ugo M,ugo.marsh@bulk.example,Ops
            """);

        Assert.Equal("complete", (string)last["type"]);
        // Items keep CSV row order, so items[0] is the manager and items[1] the report.
        var items = last["data"]["result"]["Items"].AsArray();
        Assert.All(items, i => Assert.True((bool)i["Saved"]));
        var manager = JsonNode.Parse(await client.GetStringAsync($"/api/v7/inditem/get/{(int)items[0]["IndId"]}"))["result"];
        Assert.Equal("Bloom", (string)manager["lastName"]);
        var report = Assert.Single(manager["indLinks"].AsArray());
        Assert.Equal((int)items[1]["IndId"], (int)report["id"]);
        Assert.Equal("Direct Report", (string)report["linkType"]);
    }

    [Fact]
    public async Task Saved_achievements_get_their_owners_and_parents_and_can_be_read_back()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        // An individual is saved first so that the owner named by first and last name on the
        // achievement rows exists when those rows are saved.
        await PostCsvAsync(client, "/api/a7/indadmin/save", """
            L1,FirstName,LastName,Email
            X,Vera,Knox,vera.knox@bulk.example
            """);

        // Achievement files carry the title itself in the level column: the first row is top level
        // in L1, and the second is one level deeper in L2.
        var last = await PostCsvAsync(client, "/api/a7/achadmin/save", """
            L1,L2,L3,L4,L5,Description,EndDate,FirstName,LastName
            Widen the bulk channel,,,,,Top goal,2027-06-30,Vera,Knox
            ,Open the bulk store,,,,Sub goal,2027-03-31,Vera,Knox
            """);

        Assert.Equal("complete", (string)last["type"]);
        var items = last["data"]["model"]["Items"].AsArray();
        Assert.All(items, i => Assert.True((bool)i["Saved"]));
        // The parent reference is a row index. The first data row, parent of the second, is
        // expected as 1, not as its item index 0; rows without a parent get -1, as the later tests
        // show.
        Assert.Equal(1, (int)items[1]["ParentAchRowIndex"]);
        var child = JsonNode.Parse(await client.GetStringAsync($"/api/v7/achitem/get/{(int)items[1]["AchId"]}"))["result"];
        Assert.Equal("Open the bulk store", (string)child["title"]);
    }

    [Fact]
    public async Task A_file_without_the_level_columns_is_loaded_with_its_rows_flagged()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // This header has only L1 and L2 before Description, so the row is reported with a data or
        // format issue and is not saved.
        var last = await PostCsvAsync(client, "/api/a7/achadmin/load", """
            L1,L2,Description,EndDate,FirstName,LastName
            Short header goal,,Goal,2027-06-30,Vera,Knox
            """);

        Assert.Equal("complete", (string)last["type"]);
        var item = Assert.Single(last["data"]["model"]["Items"].AsArray());
        Assert.Contains("Data or format issue", item["Issues"].ToJsonString());
        Assert.False((bool)item["Saved"]);
    }

    [Fact]
    public async Task An_achievement_without_linked_sources_has_no_artifacts()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        await PostCsvAsync(client, "/api/a7/indadmin/save", """
            L1,FirstName,LastName,Email
            X,Wes,Arden,wes.arden@bulk.example
            """);
        var last = await PostCsvAsync(client, "/api/a7/achadmin/save", """
            L1,L2,L3,L4,L5,Description,EndDate,FirstName,LastName
            Artifact free goal,,,,,Goal,2027-06-30,Wes,Arden
            """);
        var achId = (int)last["data"]["model"]["Items"][0]["AchId"];

        // An achievement created from a CSV row has no linked sources. The artifacts answer
        // therefore echoes the id with hasLinks false and an empty list.
        var artifacts = JsonNode.Parse(await client.GetStringAsync($"/api/v7/achitem/artifacts/{achId}"))["result"];

        Assert.Equal(achId, (int)artifacts["achId"]);
        Assert.False((bool)artifacts["hasLinks"]);
        Assert.Empty(artifacts["linkedSources"].AsArray());
    }

    [Fact]
    public async Task A_top_level_achievement_after_a_row_without_level_is_not_given_that_row_as_parent()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // The first row fills no level column. The following top-level row must get -1 as its
        // parent rather than pointing at the row above, and must not inherit that row's Parent has
        // issues entry.
        var last = await PostCsvAsync(client, "/api/a7/achadmin/load", """
            L1,L2,L3,L4,L5,Description,EndDate,FirstName,LastName
            ,,,,,Untitled row,2027-06-30,Vera,Knox
            Goal after the untitled row,,,,,Goal,2027-06-30,Vera,Knox
            """);

        var items = last["data"]["model"]["Items"].AsArray();
        Assert.Equal(-1, (int)items[1]["ParentAchRowIndex"]);
        Assert.DoesNotContain("Parent has issues", items[1]["Issues"].ToJsonString());
    }

    [Fact]
    public async Task A_top_level_individual_after_a_row_without_level_is_not_given_that_row_as_parent()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // The same rule holds for individuals: the row with an X in L1 after a row without any X
        // must get -1 as its parent and no Parent has issues entry.
        var last = await PostCsvAsync(client, "/api/a7/indadmin/load", """
            L1,L2,FirstName,LastName,Email
            ,,Lev,Less,lev.less@bulk.example
            X,,Topa,Level,topa.level@bulk.example
            """);

        var items = last["data"]["result"]["Items"].AsArray();
        Assert.Equal(-1, (int)items[1]["ParentIndRowIndex"]);
        Assert.DoesNotContain("Parent has issues", items[1]["Issues"].ToJsonString());
    }

    [Fact]
    public async Task Notes_of_several_continuation_rows_are_all_kept_on_the_item()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // Rows that are empty except for Notes continue the item above. The first row's note text
        // becomes the note title, and the later rows join into that one note's content with a
        // newline instead of starting new notes.
        var last = await PostCsvAsync(client, "/api/a7/achadmin/load", """
            L1,L2,L3,L4,L5,Description,EndDate,FirstName,LastName,Notes
            Noted goal,,,,,Goal,2027-06-30,Vera,Knox,Scope
            ,,,,,,,,,Phase 1
            ,,,,,,,,,Phase 2
            """);

        var note = Assert.Single(Assert.Single(last["data"]["model"]["Items"].AsArray())["Notes"].AsArray());
        Assert.Equal("Scope", (string)note["Title"]);
        Assert.Equal("Phase 1\nPhase 2", (string)note["Content"]);
    }
}
