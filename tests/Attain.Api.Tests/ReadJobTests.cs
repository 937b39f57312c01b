/*
 * Runs one theory over GET routes of the program and its modules. Each case pairs a route with a
 * JSON fragment the seeded data should contain. The check is a plain substring match on the raw
 * body, so a fragment must match the serializer's property names and spacing exactly.
 */
namespace Attain.Api.Tests;

/// <summary>
/// Read jobs of the program and its modules, each called with the seeded administrator's token on the data that
/// the boot seeds.
/// </summary>
[Collection(ProgramCollection.Name)]
public class ReadJobTests
{
    private readonly AttainApiFactory _factory;

    public ReadJobTests(AttainApiFactory factory) => _factory = factory;

    [Theory]
    [InlineData("/api/v7/workspace/list", "\"title\":\"Production\"")]
    [InlineData("/api/v7/coreitem/licenses", "\"licenseName\":\"All\"")]
    [InlineData("/api/v7/coreitem/types?types=ach", "\"internalId\":\"out\"")]
    [InlineData("/api/v7/coreitem/statuses?types=ach", "\"title\":\"Open - Critical\"")]
    [InlineData("/api/v7/filter/options?types=ach&layoutRef=list", "\"internalId\":\"achAllThisFY\"")]
    [InlineData("/api/v7/filter/options?layoutRef=list", "\"internalId\":\"achAllThisFY\"")]
    [InlineData("/api/a7/jobs/list", "\"internalRef\":\"job*ach-overdue\"")]
    [InlineData("/api/a7/sitesettings/info", "\"organizationTitle\":\"Attain\"")]
    [InlineData("/api/ai/v7/chatsetting/list", "\"title\":\"Default Chat Settings\"")]
    [InlineData("/api/ai/v7/chat/tools", "\"name\":\"search_my_chats\"")]
    [InlineData("/api/hub/v7/object/Default", "\"sourceRef\":\"ServiceNowProjects\"")]
    public async Task A_read_job_answers_the_seeded_data(string route, string expected)
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // A raw GetAsync keeps both the status code and the unparsed text for the two checks
        // below.
        var response = await client.GetAsync(route);

        Assert.Equal(200, (int)response.StatusCode);
        Assert.Contains(expected, await response.Content.ReadAsStringAsync());
    }
}
