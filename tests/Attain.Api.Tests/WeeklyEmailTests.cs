using System.Text.Json.Nodes;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Tests;

/// <summary>
/// The weekly e-mail digest for one individual. Mail itself is not sent here: the site's e-mail notifications
/// (ref*sa-email-notifications) are off and Attain:SendMailProductionMode is not "true", so the send-email action
/// ends as EmailOff without opening an SMTP connection.
/// </summary>
[Collection(ProgramCollection.Name)]
public class WeeklyEmailTests
{
    private readonly AttainApiFactory _factory;

    public WeeklyEmailTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task The_weekly_digest_of_an_individual_with_an_account_is_generated()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var saved = await BulkLoadTests.PostCsvAsync(client, "/api/a7/indadmin/save", """
            L1,FirstName,LastName,Email
            X,Xena,Bright,xena.bright@digest.example
            """);
        var indId = (int)saved["data"]["result"]["Items"][0]["IndId"];

        var sendTo = $"digest-{Guid.NewGuid():N}@digest.example";

        var response = await client.PostAsync($"/api/v7/event/email/weekly/{indId}?sendTo={sendTo}", null);

        Assert.Equal(200, (int)response.StatusCode);
        Assert.Equal("OK", (string)JsonNode.Parse(await response.Content.ReadAsStringAsync())["result"]);
        using var scope = _factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IDbContextFactory<AttainDbContext>>().CreateDbContext();
        var generated = db.Set<SYSEvent>().Where(e => e.EventData.Contains(sendTo)).Select(e => e.EventData).ToList();
        Assert.Contains("Xena", Assert.Single(generated));
    }
}
