/*
 * Resolves the program's registered IDbContextFactory for AttainDbContext from a new scope and
 * checks two things. The first is that the model was built from the entity mappings. The second is
 * that booting on an empty database created and seeded it with settings and an account having role
 * 1 and login admin.
 */
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class StorageTests
{
    private readonly AttainApiFactory _factory;

    public StorageTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public void The_core_context_registered_by_the_program_builds_its_model_from_the_mappings()
    {
        using var scope = _factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IDbContextFactory<AttainDbContext>>().CreateDbContext();

        Assert.NotNull(db.Model.FindEntityType(typeof(CORAccount)));
        Assert.NotNull(db.Model.FindEntityType(typeof(REFSetting)));
        // A count over 200 tells a model built from the whole mapping set apart from one holding
        // only the two types checked above.
        Assert.True(db.Model.GetEntityTypes().Count() > 200);
    }

    [Fact]
    public void Booting_on_empty_data_creates_and_seeds_the_core_database_with_its_administrator()
    {
        using var scope = _factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IDbContextFactory<AttainDbContext>>().CreateDbContext();

        // Any() runs a query, so this passes only if seeding has already happened by the time the
        // factory has booted the program.
        Assert.True(db.Set<REFSetting>().Any());
        Assert.Contains(db.Set<CORAccount>(), a => a.RoleId == 1 && a.Login == "admin");
    }
}
