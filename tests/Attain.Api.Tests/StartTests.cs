/*
 * Checks that an authorized route, called without a bearer token, answers 401 and that its body
 * holds the JSON pair strategy sql.
 */
namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class StartTests
{
    private readonly AttainApiFactory _factory;

    public StartTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task An_authorized_route_answers_401_with_the_programs_json_when_no_token_is_given()
    {
        using var client = _factory.CreateClient();

        var response = await client.GetAsync("/api/v7/WeatherForecast/admin");

        Assert.Equal(401, (int)response.StatusCode);
        // The body is read as plain text, so a single substring check pins down both the key and
        // its value.
        Assert.Contains("\"strategy\":\"sql\"", await response.Content.ReadAsStringAsync());
    }
}
