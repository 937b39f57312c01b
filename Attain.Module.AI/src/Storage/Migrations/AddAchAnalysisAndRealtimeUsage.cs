/*
 * Adds three tables in a single step: AchAnalysis with its history copy AchAnalysis_History, and
 * GAIRealtimeUsage, followed by one index on each. Down removes the same three tables. None of
 * them declares a foreign key, so the steps in either method can run in any order, and no row in
 * another table is touched. Each table has an identity key and the same trailing audit columns as
 * the tables of InitializeAiStorage, ending in a server-maintained RowVersion.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.AI.Storage.Migrations
{
    /// <summary>
    /// Creates the tables of the AI module that the model maps and InitializeAiStorage does not create:
    /// the Ach analyses and their history, and the realtime usage records.
    /// </summary>
    [DbContext(typeof(AiAttainMigrationsDbContext))]
    [Migration("20261218150000_AddAchAnalysisAndRealtimeUsage")]
    public partial class AddAchAnalysisAndRealtimeUsage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each AchAnalysis row needs an AchId and a Confidence int. GeneratedBy is capped at
            // 128 characters and Result is unbounded text. The key counts from 1 in steps of 1, so
            // the first rows get Id 1, 2 and 3.
            migrationBuilder.CreateTable(
                name: "AchAnalysis",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    Confidence = table.Column<int>(type: "int", nullable: false),
                    GeneratedBy = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    Result = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                    table.PrimaryKey("PK_AchAnalysis", x => x.Id);
                });

            // The history copy repeats the AchAnalysis columns, but AchId and Confidence become
            // nullable, and ChangeType and Hidden are added as required columns.
            migrationBuilder.CreateTable(
                name: "AchAnalysis_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    AchId = table.Column<int>(type: "int", nullable: true),
                    Confidence = table.Column<int>(type: "int", nullable: true),
                    GeneratedBy = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    Result = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    // Keyed on its own HistoryId rather than Id, so many history rows can carry
                    // the same Id, one for each recorded change.
                    table.PrimaryKey("PK_AchAnalysis_History", x => x.HistoryId);
                });

            // Every GAIRealtimeUsage row needs a SessionId and a Timestamp. CallId and ResponseId
            // are optional strings of at most 64 characters, and UsageJson is unbounded text.
            migrationBuilder.CreateTable(
                name: "GAIRealtimeUsage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SessionId = table.Column<int>(type: "int", nullable: false),
                    CallId = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: true),
                    ResponseId = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: true),
                    UsageJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Timestamp = table.Column<DateTime>(type: "datetime2", nullable: false),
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
                    table.PrimaryKey("PK_GAIRealtimeUsage", x => x.Id);
                });

            // AchId is not unique, so one achievement can have several analyses; this index finds
            // them without scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_AchAnalysis_AchId",
                table: "AchAnalysis",
                column: "AchId");

            // A composite, non-unique index, so the history rows of one Id can be read in Version
            // order.
            migrationBuilder.CreateIndex(
                name: "IX_AchAnalysisHistory_Id_Version",
                table: "AchAnalysis_History",
                columns: new[] { "Id", "Version" });

            // A non-unique index on SessionId for reading a session's usage rows. SessionId has no
            // foreign key, so deleting a session elsewhere does not remove these rows.
            migrationBuilder.CreateIndex(
                name: "IX_GAIRealtimeUsage_SessionId",
                table: "GAIRealtimeUsage",
                column: "SessionId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table drops its indexes with it, so Down needs no DropIndex calls. With
            // no foreign keys among the three tables, the drop order does not matter.
            migrationBuilder.DropTable(
                name: "AchAnalysis");

            migrationBuilder.DropTable(
                name: "AchAnalysis_History");

            migrationBuilder.DropTable(
                name: "GAIRealtimeUsage");
        }
    }
}
