using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Sources.Storage.Migrations
{
    public partial class InitializeSourcesStorage : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "REFSourceAuthority_History");

            migrationBuilder.DropTable(
                name: "REFSourceType_History");

            migrationBuilder.DropTable(
                name: "SOUArtifactAccessLog");

            migrationBuilder.DropTable(
                name: "SOUArtifactChunk");

            migrationBuilder.DropTable(
                name: "SOUChangeEvent");

            migrationBuilder.DropTable(
                name: "SOUIndexState");

            migrationBuilder.DropTable(
                name: "SOUSource_History");

            migrationBuilder.DropTable(
                name: "SOUSourceSummary");

            migrationBuilder.DropTable(
                name: "SOUSourceSummary_History");

            migrationBuilder.DropTable(
                name: "SOUSourceToAch");

            migrationBuilder.DropTable(
                name: "SOUSourceToAch_History");

            migrationBuilder.DropTable(
                name: "SOUStateTransitionLog");

            migrationBuilder.DropTable(
                name: "SOUStateTransitionLog_History");

            migrationBuilder.DropTable(
                name: "SOUArtifactText");

            migrationBuilder.DropTable(
                name: "SOUArtifact");

            migrationBuilder.DropTable(
                name: "SOUSource");

            migrationBuilder.DropTable(
                name: "REFSourceAuthority");

            migrationBuilder.DropTable(
                name: "REFSourceType");
        }
    }
}
