namespace Attain.Api.Tests;

/// <summary>
/// The answer of a route as a client gets it: an error keeps its status code, a module's error its message, the
/// list layouts take a request without a body (J10) and the default theme resolves to one action (J35).
/// </summary>
[Collection(ProgramCollection.Name)]
public class RouteAnswerTests
{
    private readonly AttainApiFactory _factory;

    public RouteAnswerTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task An_error_result_keeps_its_status_code()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // the development-only process routes answer NotFound() outside Development
        var (status, _) = await client.CallAsync(HttpMethod.Post, "/api/a7/process/allocate?mb=1");

        Assert.Equal(404, status);
    }

    [Fact]
    public async Task A_module_route_answers_its_error_with_a_message()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        var (status, body) = await client.CallAsync(HttpMethod.Post, "/api/communication/v7/setting/update", new { scope = 1, id = int.MaxValue });

        Assert.Equal(500, status);
        Assert.Contains("update an communication setting", (string)body["message"]);
    }

    [Fact]
    public async Task The_list_layouts_take_a_request_without_a_body_as_the_favorite_filter()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        foreach (var route in new[] { "ach/list", "ind/list", "ind/nested" })
        {
            var (status, body) = await client.CallAsync(HttpMethod.Post, $"/api/v7/{route}?skip=0&take=5");

            Assert.True(status == 200, body?.ToJsonString());
            Assert.NotNull(body["result"]["items"]);
        }
    }

    [Fact]
    public async Task The_default_theme_route_answers()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        var (status, body) = await client.CallAsync(HttpMethod.Get, "/api/v7/settings/themes/default");

        Assert.True(status == 200, body?.ToJsonString());
    }
}
