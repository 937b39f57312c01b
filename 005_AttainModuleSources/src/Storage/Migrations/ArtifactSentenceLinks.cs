using Attain.Module.Sources.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Attain.Module.Sources.Storage.Migrations
{
    public partial class ArtifactSentenceLinks : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "CORAchToArtifactSentence");

            migrationBuilder.DropTable(
                name: "CORAchToArtifactSentence_History");

            migrationBuilder.DropTable(
                name: "SOUArtifactSentence");
        }
    }
}
