/*
 * Posts to the storage seed route with no body and reads the whole server-sent event stream as one
 * string before checking it.
 */
namespace Attain.Api.Tests;

/// <summary>J54: seeding the storage again streams its steps and ends with the done event.</summary>
[Collection(ProgramCollection.Name)]
public class SeedStorageTests
{
    private readonly AttainApiFactory _factory;

    public SeedStorageTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task Seeding_an_already_seeded_storage_streams_its_steps_and_finishes()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        using var response = await client.PostAsync("/api/a7/storage/seed", null);
        var events = await response.Content.ReadAsStringAsync();

        Assert.Equal("text/event-stream", response.Content.Headers.ContentType?.MediaType);
        Assert.Contains("Seeding 'REFSetting'", events);
        // Splitting on the data prefix and taking the last piece checks that the final event is
        // the done event, not merely that one appears somewhere.
        Assert.Contains("\"type\":\"done\"", events.Split("data: ").Last());
    }
}
