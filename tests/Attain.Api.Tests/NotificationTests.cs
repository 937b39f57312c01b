using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Tests;

/// <summary>
/// J32: an overdue alert dismissed by the account is stored as a notification of its own (with its history), which
/// the account then marks read and flagged.
/// </summary>
[Collection(ProgramCollection.Name)]
public class NotificationTests
{
    private readonly AttainApiFactory _factory;

    public NotificationTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_dismissed_overdue_alert_is_stored_and_then_read_and_flagged()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var created = await client.CreateAchievementAsync(JobApi.Unique("Overdue outcome"));

        var dismissed = await client.PostResultAsync("/api/v7/notify/dismiss", new
        {
            internalRef = "ach-end-dates-overdue",
            data = $"{{\"AchId\":{(int)created["id"]}}}",
            occurredAt = DateTime.UtcNow,
        });
        Assert.True((bool)dismissed);

        // read answers true only for a notification that the account holds: the one just stored
        var id = 1;
        while (id < 100 && !(bool)await client.PostResultAsync("/api/v7/notify/read", new { id }))
            id++;
        Assert.True(id < 100, "no stored notification could be marked read");
        Assert.True((bool)await client.PostResultAsync("/api/v7/notify/flag", new { id }));
    }

    [Theory]
    [InlineData("ach-end-dates-overdue", "id")]
    [InlineData("ach-indicators-overdue", "achid")]
    public async Task A_dismissed_alert_is_stored_for_the_achievement_its_list_data_names(string internalRef, string key)
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Alerted outcome")))["id"];

        await client.PostResultAsync("/api/v7/notify/dismiss", new { internalRef, data = $"{{\"{key}\":{achId}}}", occurredAt = DateTime.UtcNow });

        using var scope = _factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IDbContextFactory<AttainDbContext>>().CreateDbContext();
        Assert.Single(db.Set<SYSNotify>().Where(x => x.InternalRef == internalRef && x.AchId == achId));
    }
}
