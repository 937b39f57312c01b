using System.Net.Http.Json;

namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class SignInTests
{
    private readonly AttainApiFactory _factory;

    public SignInTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_wrong_password_for_the_seeded_administrator_answers_with_the_codes_own_error()
    {
        using var client = _factory.CreateClient();

        var response = await client.PostAsJsonAsync("/api/v1.2/SignIn", new { username = "admin", password = "not-the-password" });

        Assert.False(response.IsSuccessStatusCode);
        Assert.Contains("The password is incorrect", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task The_swagger_document_lists_the_routes_of_the_program_and_of_its_modules()
    {
        using var client = _factory.CreateClient();

        var document = await client.GetStringAsync("/swagger/v7/swagger.json");

        Assert.Contains("/api/v7/Account/signin", document, StringComparison.OrdinalIgnoreCase);
        Assert.Contains("/api/hub/v7/object", document, StringComparison.OrdinalIgnoreCase);
    }
}
