using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Sources.Storage.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SourcesMigrationsDbContext))]
    [Migration("20260611000000_ArtifactSentenceLinks")]
    public partial class ArtifactSentenceLinks : Migration
    {
    }
}
