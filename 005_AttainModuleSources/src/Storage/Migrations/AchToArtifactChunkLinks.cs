using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Sources.Storage.Migrations
{
    public partial class AchToArtifactChunkLinks : Migration 
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "CORAchToArtifactChunk",
                schema: null);

            migrationBuilder.DropTable(
                name: "CORAchToArtifactChunk_History",
                schema: null);
        }
    }
}
