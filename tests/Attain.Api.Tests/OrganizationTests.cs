/*
 * Takes the organization seeded at boot from the list by its title, reads it by id to check its
 * type and title, and checks that an id outside the data answers status 500 with a not-found
 * message.
 */
namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class OrganizationTests
{
    private readonly AttainApiFactory _factory;

    public OrganizationTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task The_seeded_organization_is_listed_and_read_and_an_unknown_one_is_not_found()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        var list = (await client.GetResultAsync("/api/v7/orgitem/list")).AsArray();
        // Single throws if the list holds no organization with this title or more than one.
        var id = (int)list.Single(o => (string)o["title"] == "Attain")["id"];
        var organization = await client.GetResultAsync($"/api/v7/orgitem/get/{id}");
        var unknown = await client.CallAsync(HttpMethod.Get, "/api/v7/orgitem/get/999999");

        Assert.Equal("org", (string)organization["type"]);
        Assert.Equal("Attain", (string)organization["title"]);
        Assert.Equal(500, unknown.Status);
        Assert.Equal("Organization #999999 not found.", (string)unknown.Body["message"]);
    }
}
