/*
 * Covers the administrator's sign-in routes. The older v1.2 route is tried with a wrong password.
 * The v7 flow then reports the temporary password as expired, changes it, and signs in again for
 * an account token. Each token is tested on a client of its own, so no header set on the
 * signing-in client affects the check.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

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
    public async Task The_seeded_administrator_signs_in_changes_the_temporary_password_and_the_tokens_open_an_authorized_route()
    {
        using var client = _factory.CreateClient();
        // The temporary password is read from the factory before this test replaces it. The
        // factory's administrator token is checked before the change as well.
        var temporary = _factory.TemporaryPassword;

        await AssertAuthorizedRouteOpensAsync(await _factory.AdministratorTokenAsync());

        var expired = await PostAsync(client, "/api/v7/Account/signin", new { accName = "admin", accPassword = temporary });
        Assert.True(expired.GetProperty("result").GetProperty("passwordExpired").GetBoolean());

        // The change ties back to the expired sign-in through its correlation identifier and
        // identity token. The new password is given twice, and 204 means it was accepted.
        var changed = await client.PostAsJsonAsync("/api/v7/Account/access", new
        {
            guid = expired.GetProperty("result").GetProperty("correlationIdentifier").GetString(),
            oldPassword = temporary,
            newPassword = "Fresh-Passw0rd!",
            confirmPassword = "Fresh-Passw0rd!",
            identityToken = expired.GetProperty("result").GetProperty("identity").GetString()
        });
        Assert.Equal(204, (int)changed.StatusCode);

        var signedIn = await PostAsync(client, "/api/v7/Account/signin", new { accName = "admin", accPassword = "Fresh-Passw0rd!" });
        Assert.True(signedIn.GetProperty("success").GetBoolean());
        // The token that opens the context route is the account token nested under the result's
        // apis.
        await AssertAuthorizedRouteOpensAsync(signedIn.GetProperty("result").GetProperty("apis").GetProperty("accountToken").GetString());
    }

    /// <summary>
    /// The status is not checked, so a failed request shows up as a missing property when the
    /// caller reads the element.
    /// </summary>
    private static async Task<JsonElement> PostAsync(HttpClient client, string route, object body) =>
        JsonDocument.Parse(await (await client.PostAsJsonAsync(route, body)).Content.ReadAsStringAsync()).RootElement;

    /// <summary>
    /// Uses a fresh client for each call, so the given token is its only authorization. The body
    /// must name the admin account.
    /// </summary>
    private async Task AssertAuthorizedRouteOpensAsync(string token)
    {
        using var client = _factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

        var response = await client.GetAsync("/api/v7/Account/context");

        Assert.Equal(200, (int)response.StatusCode);
        Assert.Contains("\"name\":\"admin\"", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task The_swagger_document_lists_the_routes_of_the_program_and_of_its_modules()
    {
        using var client = _factory.CreateClient();

        // The v7 document must list both a route of the program and a route of a module, with the
        // path matched without regard to case.
        var document = await client.GetStringAsync("/swagger/v7/swagger.json");

        Assert.Contains("/api/v7/Account/signin", document, StringComparison.OrdinalIgnoreCase);
        Assert.Contains("/api/hub/v7/object", document, StringComparison.OrdinalIgnoreCase);
    }
}
