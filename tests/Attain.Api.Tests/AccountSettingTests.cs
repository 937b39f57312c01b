/*
 * Checks that a saved account setting comes back from the settings list with its value and option
 * label, and that saving an unknown setting is answered with a 500 and a message.
 */
namespace Attain.Api.Tests;

/// <summary>J38: a personal account setting is saved and read back.</summary>
[Collection(ProgramCollection.Name)]
public class AccountSettingTests
{
    private readonly AttainApiFactory _factory;

    public AccountSettingTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_personal_setting_is_read_back_with_its_option_label()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        await client.PostResultAsync("/api/v7/settings/account", new { settingInternalName = "detail*expand-empty-sections", selectedOptionInternalName = "0" });
        // CallAsync hands back the status and body instead of only the result, which lets the
        // refused save of an unknown setting be checked below.
        var (status, body) = await client.CallAsync(HttpMethod.Post, "/api/v7/settings/account", new { settingInternalName = "no*such-setting", selectedOptionInternalName = "0" });

        var setting = (await client.GetResultAsync("/api/v7/settings/account")).AsArray().Single(s => (string)s["internalRef"] == "detail*expand-empty-sections");
        Assert.Equal(("0", "No"), ((string)setting["value"], (string)setting["label"]));
        Assert.Equal(500, status);
        Assert.Equal("Error trying to update account settings.", (string)body["message"]);
    }
}
