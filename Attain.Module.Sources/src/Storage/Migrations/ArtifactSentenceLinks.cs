/*
 * Adds sentence rows under an extracted artifact text, plus the tables that tie an Ach id to one
 * sentence, in the same live-plus-history layout as the chunk links. Up creates the link history
 * table, then SOUArtifactSentence, then the live link table. That order matters: the live table's
 * foreign key needs SOUArtifactSentence, and SOUArtifactSentence's needs SOUArtifactText from
 * InitializeSourcesStorage. Indexes follow once all three tables exist, and Down drops the tables
 * in reverse dependency order.
 */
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
        // Creates the tables that Down drops, as the current mappings shape them.
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // No foreign keys guard this history table, so its rows stay after a sentence or link
            // is deleted. Copied columns are nullable, and ChangeType and Hidden are required
            // extras. Id is a plain int, so several history rows can carry the same link Id.
            migrationBuilder.CreateTable(
                name: "CORAchToArtifactSentence_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: true),
                    ArtifactSentenceId = table.Column<int>(type: "int", nullable: true),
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
                    // HistoryId is an identity starting at 1 and rising by 1, so each stored
                    // version gets a distinct key even when Id repeats.
                    table.PrimaryKey("PK_CORAchToArtifactSentence_History", x => x.HistoryId);
                });

            // Each sentence records a ParagraphNumber, a SentenceNumber and StartChar and EndChar
            // offsets, all required ints. The schema checks none of their ranges, so keeping
            // StartChar at or below EndChar is up to the writer. Text is required, while Embedding
            // (raw varbinary(max) bytes) and TokenCount are nullable.
            migrationBuilder.CreateTable(
                name: "SOUArtifactSentence",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ArtifactTextId = table.Column<int>(type: "int", nullable: false),
                    ParagraphNumber = table.Column<int>(type: "int", nullable: false),
                    SentenceNumber = table.Column<int>(type: "int", nullable: false),
                    StartChar = table.Column<int>(type: "int", nullable: false),
                    EndChar = table.Column<int>(type: "int", nullable: false),
                    Text = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Embedding = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    TokenCount = table.Column<int>(type: "int", nullable: true),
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
                    table.PrimaryKey("PK_SOUArtifactSentence", x => x.Id);
                    // Cascade removes a text's sentences when the text goes, and the link table's
                    // own cascade then removes their Ach links as well. A deleted source reaches
                    // here through its artifacts and texts.
                    table.ForeignKey(
                        name: "FK_SOUArtifactSentence_SOUArtifactText_ArtifactTextId",
                        column: x => x.ArtifactTextId,
                        principalTable: "SOUArtifactText",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // LinkType and Confirmed are required along with the four ids, whereas Reason,
            // MatchScore and GeneratedBy may be null. RowVersion lets EF detect two concurrent
            // updates of one link.
            migrationBuilder.CreateTable(
                name: "CORAchToArtifactSentence",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    ArtifactSentenceId = table.Column<int>(type: "int", nullable: false),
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
                    table.PrimaryKey("PK_CORAchToArtifactSentence", x => x.Id);
                    // Only ArtifactSentenceId has a foreign key, so AchId, SourceId and ArtifactId
                    // are not checked against any table here. Deleting a sentence deletes its
                    // links.
                    table.ForeignKey(
                        name: "FK_CORAchToArtifactSentence_SOUArtifactSentence_ArtifactSentenceId",
                        column: x => x.ArtifactSentenceId,
                        principalTable: "SOUArtifactSentence",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactSentence_AchId",
                table: "CORAchToArtifactSentence",
                column: "AchId");

            // One link per Ach id and sentence: AchId 3 with ArtifactSentenceId 40 can be inserted
            // once, and a second copy of that pair fails.
            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactSentence_AchId_ArtifactSentenceId",
                table: "CORAchToArtifactSentence",
                columns: new[] { "AchId", "ArtifactSentenceId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactSentence_ArtifactSentenceId",
                table: "CORAchToArtifactSentence",
                column: "ArtifactSentenceId");

            // SourceId carries no foreign key, so this index is what lets all sentence links of
            // one source be found by index.
            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactSentence_SourceId",
                table: "CORAchToArtifactSentence",
                column: "SourceId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactSentenceHistory_AchId",
                table: "CORAchToArtifactSentence_History",
                column: "AchId");

            // Together with the AchId index above, this finds all stored versions of one link by
            // its Id or its Ach id.
            migrationBuilder.CreateIndex(
                name: "IX_CORAchToArtifactSentenceHistory_Id",
                table: "CORAchToArtifactSentence_History",
                column: "Id");

            // The key order follows reading order within a text, so text 4's rows sort as
            // paragraph 1 sentence 1, paragraph 1 sentence 2, paragraph 2 sentence 1 and so on.
            // The index isn't unique, so two rows with the same numbers are accepted. Its leading
            // ArtifactTextId also covers lookups along the foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_SOUArtifactSentence_ArtifactTextId_ParagraphNumber_SentenceNumber",
                table: "SOUArtifactSentence",
                columns: new[] { "ArtifactTextId", "ParagraphNumber", "SentenceNumber" });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The link table goes first because its foreign key references SOUArtifactSentence,
            // and SQL Server refuses to drop a table that a foreign key still points at. The
            // history table has no such tie.
            migrationBuilder.DropTable(
                name: "CORAchToArtifactSentence");

            migrationBuilder.DropTable(
                name: "CORAchToArtifactSentence_History");

            migrationBuilder.DropTable(
                name: "SOUArtifactSentence");
        }
    }
}
