using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Sources.Storage.Migrations
{
    /// <inheritdoc />
    public partial class ArtifactSentenceLinks : Migration
    {
    }
}
