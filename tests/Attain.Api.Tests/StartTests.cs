namespace Attain.Api.Tests;

public class StartTests : IClassFixture<AttainApiFactory>
{
    private readonly AttainApiFactory _factory;

    public StartTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task The_program_starts_and_answers_an_http_request()
    {
        using var client = _factory.CreateClient();

        var response = await client.GetAsync("/api/v7/WeatherForecast");

        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}");
    }
}
