/*
 * Adds the tables that tie an Ach id to one artifact chunk: a live link table keyed by an identity
 * Id, and a history table with the same columns under its own HistoryId. Up creates the history
 * table first, then the live table. The live table's foreign key reaches SOUArtifactChunk, so
 * InitializeSourcesStorage has to be applied before this migration. The indexes come after the
 * tables they name. Down drops both tables, and since neither references the other, their drop
 * order does not matter.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Sources.Storage.Migrations
{
    public partial class AchToArtifactChunkLinks : Migration 
    {
        // Creates the tables that Down drops, as the current mappings shape them.
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // No foreign keys guard the history table, so its rows outlive a deleted link or
            // chunk. The copied columns are nullable, and ChangeType and Hidden are required
            // columns the live table lacks. Id is a plain int, so many history rows can carry the
            // same link Id.
            migrationBuilder.CreateTable(
                name: "CORAchToArtifactChunk_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: true),
                    ArtifactChunkId = table.Column<int>(type: "int", nullable: true),
                    SourceId = table.Column<int>(type: "int", nullable: true),
                    ArtifactId = table.Column<int>(type: "int", nullable: true),
                    Reason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MatchScore = table.Column<double>(type: "float", nullable: true),
                    LinkType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Confirmed = table.Column<bool>(type: "bit", nullable: true),
                    GeneratedBy = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // HistoryId, not Id, is the key. SQL Server numbers it from 1 in steps of 1,
                    // so each stored version gets its own row.
                    table.PrimaryKey("PK_CORAchToArtifactChunk_History", x => x.HistoryId);
                });

            // AchId, ArtifactChunkId, SourceId, ArtifactId, LinkType and Confirmed are required,
            // so an insert missing any of them fails; Reason, MatchScore and GeneratedBy may stay
            // null. RowVersion is a SQL Server timestamp that the server changes on every write,
            // which lets EF notice when two writers edit the same link.
            migrationBuilder.CreateTable(
                name: "CORAchToArtifactChunk",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    ArtifactChunkId = table.Column<int>(type: "int", nullable: false),
                    SourceId = table.Column<int>(type: "int", nullable: false),
                    ArtifactId = table.Column<int>(type: "int", nullable: false),
                    Reason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MatchScore = table.Column<double>(type: "float", nullable: true),
                    LinkType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Confirmed = table.Column<bool>(type: "bit", nullable: false),
                    GeneratedBy = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToArtifactChunk", x => x.Id);
                    // Only ArtifactChunkId is bound by a foreign key; AchId, SourceId and
                    // ArtifactId are stored without one. Cascade deletes a chunk's links with the
                    // chunk. Chunks cascade from text, text from artifact and artifact from
                    // source, so deleting a source reaches these rows too.
                    table.ForeignKey(
                        name: "FK_CORAchToArtifactChunk_SOUArtifactChunk_ArtifactChunkId",
                        column: x => x.ArtifactChunkId,
                        principalTable: "SOUArtifactChunk",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactChunk_AchId",
                table: "CORAchToArtifactChunk",
                column: "AchId");

            // The unique pair allows one link per Ach id and chunk: inserting AchId 7 with
            // ArtifactChunkId 12 a second time fails, while AchId 7 with chunk 13 is accepted.
            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactChunk_AchId_ArtifactChunkId",
                table: "CORAchToArtifactChunk",
                columns: new[] { "AchId", "ArtifactChunkId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactChunk_ArtifactChunkId",
                table: "CORAchToArtifactChunk",
                column: "ArtifactChunkId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactChunk_SourceId",
                table: "CORAchToArtifactChunk",
                column: "SourceId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactChunkHistory_AchId",
                table: "CORAchToArtifactChunk_History",
                column: "AchId");

            // With the AchId index above, this lets the history of one link be read by its Id or
            // by its Ach id.
            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactChunkHistory_Id",
                table: "CORAchToArtifactChunk_History",
                column: "Id");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table takes its indexes and foreign key with it, so Down needs no
            // DropIndex calls; a null schema means the default one.
            migrationBuilder.DropTable(
                name: "CORAchToArtifactChunk",
                schema: null);

            migrationBuilder.DropTable(
                name: "CORAchToArtifactChunk_History",
                schema: null);
        }
    }
}
