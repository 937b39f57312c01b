/*
 * Feeds a user CSV to the ETL create route as a base64 data URI once etl*enable is on. The result
 * is checked either through the latest ETL log or by reading accounts straight from the database
 * through the program's IDbContextFactory. The second test must load, edit the stored account, set
 * the hierarchy filter and load again, in that order.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Tests;

/// <summary>
/// User provisioning from an uploaded CSV feed (RALDEDEX ETL), switched on by the site setting etl*enable.
/// </summary>
[Collection(ProgramCollection.Name)]
public class EtlTests
{
    private readonly AttainApiFactory _factory;

    public EtlTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task An_uploaded_user_feed_creates_each_user_once_and_logs_it()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        await SystemSettings.SetAsync(client, "etl*enable", "true");
        // Sam's MANAGER_ID names Rita's ASSOCIATE_ID, so the feed holds a manager row and a report
        // row, and Rita has an empty manager.
        var csv = """
            EMAIL_ADDRESS,LOGIN,FIRST_NAME,LAST_NAME,DISPLAY_NAME,ASSOCIATE_ID,MANAGER_ID,Visible
            rita.moss@etl.example,rita.moss@etl.example,Rita,Moss,Rita Moss,ETL-R1,,1
            sam.holt@etl.example,sam.holt@etl.example,Sam,Holt,Sam Holt,ETL-S1,ETL-R1,1
            """;

        var response = await client.PostAsJsonAsync("/api/v7/etl/create",
            new { link = "feed.csv", data = "data:text/csv;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(csv)) });

        Assert.Equal(200, (int)response.StatusCode);
        var log = JsonNode.Parse(await client.GetStringAsync("/api/v7/etl/latestlog"))["result"].AsArray();
        // Both users must log a create-info line whose message starts with their display name, and
        // no line of the run may be a create-error.
        Assert.Contains(log, l => (string)l["kind"] == "create-info" && ((string)l["message"]).StartsWith("Created user Sam Holt"));
        Assert.Contains(log, l => (string)l["kind"] == "create-info" && ((string)l["message"]).StartsWith("Created user Rita Moss"));
        Assert.DoesNotContain(log, l => (string)l["kind"] == "create-error");
    }

    [Fact]
    public async Task An_account_without_an_individual_outside_the_hierarchy_filter_is_deactivated()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        await SystemSettings.SetAsync(client, "etl*enable", "true");
        // Eight hex characters of a new GUID keep this run's logins and associate IDs apart from
        // earlier runs against the same database.
        var id = Guid.NewGuid().ToString("N")[..8];
        var csv = $"""
            EMAIL_ADDRESS,LOGIN,FIRST_NAME,LAST_NAME,DISPLAY_NAME,ASSOCIATE_ID,MANAGER_ID,Visible
            boss.{id}@etl.example,boss.{id}@etl.example,Bo,Boss,Bo Boss,ETL-B{id},,1
            nina.{id}@etl.example,nina.{id}@etl.example,Nina,Loose,Nina Loose,ETL-N{id},,1
            """;
        async Task LoadAsync() => Assert.Equal(200, (int)(await client.PostAsJsonAsync("/api/v7/etl/create",
            new { link = "feed.csv", data = "data:text/csv;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(csv)) })).StatusCode);
        await LoadAsync();
        using var scope = _factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IDbContextFactory<AttainDbContext>>().CreateDbContext();
        var account = db.Set<CORAccount>().Single(x => x.Login == $"nina.{id}@etl.example");
        // Clearing IndId and forcing Active on gives an account with no individual, which the
        // second load must switch off.
        account.IndId = null;
        account.Active = true;
        db.SaveChanges();

        await SystemSettings.SetAsync(client, "etl*hierarchy-email-filter", $"boss.{id}@etl.example");
        // The finally puts the filter back to an empty value even if the load fails, because the
        // program is shared across the test collection.
        try { await LoadAsync(); }
        finally { await SystemSettings.SetAsync(client, "etl*hierarchy-email-filter", ""); }

        // Reload is needed because the tracked entity still holds the Active value from before the
        // second load.
        db.Entry(account).Reload();
        Assert.False(account.Active);
    }
}
