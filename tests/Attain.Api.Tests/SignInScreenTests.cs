/*
 * Follows the wizard's two calls with a client that starts without sign-in. The device post
 * answers with a token in its Authorization response header, and that token becomes the bearer for
 * the identity checks.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace Attain.Api.Tests;

/// <summary>J02: the Account Wizard validates a device, then an identity with the token that the device got.</summary>
[Collection(ProgramCollection.Name)]
public class SignInScreenTests
{
    private readonly AttainApiFactory _factory;

    public SignInScreenTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_validated_device_token_lets_the_wizard_validate_an_existing_identity_only()
    {
        using var client = _factory.CreateClient();
        var device = new { name = "phone", token = "device-token", deviceType = 1 };

        using var uri = await client.PostAsJsonAsync("/api/v7/account/uri", device);
        Assert.Equal(200, (int)uri.StatusCode);
        // The header is parsed as a scheme plus a parameter, and only the parameter, the token
        // itself, is kept.
        var awa = AuthenticationHeaderValue.Parse(uri.Headers.GetValues("Authorization").Single()).Parameter;
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", awa);

        var (known, _) = await client.CallAsync(HttpMethod.Post, "/api/v7/account/identity", new { device.name, device.token, device.deviceType, identity = "admin", sole = true });
        // The same device fields and token are sent and only the identity differs. The 500 and its
        // message therefore come from the unknown user name alone.
        var (unknown, body) = await client.CallAsync(HttpMethod.Post, "/api/v7/account/identity", new { device.name, device.token, device.deviceType, identity = "nobody-here", sole = true });

        Assert.Equal(200, known);
        Assert.Equal(500, unknown);
        Assert.Contains("The Username does not exist", (string)body["message"]);
    }
}
