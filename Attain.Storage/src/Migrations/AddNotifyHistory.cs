/*
 * Migration against AttainDbContext whose Up creates the SYSNotify_History table and whose Down
 * drops it, so applying and then reverting it leaves the schema as it was. The table gets only a
 * primary key: no foreign keys, indexes or unique constraints.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations;

/// <summary>
/// Creates the history of notifications (SYSNotify_History), which SYSNotify keeps as every other
/// versioned entity keeps its own.
/// </summary>
[DbContext(typeof(AttainDbContext))]
[Migration("20261218213000_AddNotifyHistory")]
public partial class AddNotifyHistory :
    Migration
{
    /// <summary>
    /// HistoryId is an identity column (seed 1, step 1), so SQL Server numbers the rows itself.
    /// RowVersion is a rowversion column, which SQL Server sets on every insert or update.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.CreateTable(
            name: "SYSNotify_History",
            columns: table => new
            {
                HistoryId = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Id = table.Column<int>(type: "int", nullable: false),
                InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                OccurredAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                AchId = table.Column<int>(type: "int", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<int>(type: "int", nullable: false),
                ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                ModifiedBy = table.Column<int>(type: "int", nullable: false),
                ProxyId = table.Column<int>(type: "int", nullable: true),
                ChangeType = table.Column<int>(type: "int", nullable: false),
                Hidden = table.Column<bool>(type: "bit", nullable: false),
                Version = table.Column<int>(type: "int", nullable: false),
                RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
            },
            constraints: table =>
            {
                // The key is HistoryId alone and Id has no unique constraint, so many history rows
                // can carry the same Id.
                table.PrimaryKey("PK_SYSNotify_History", x => x.HistoryId);
            });
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the table also deletes every history row it holds.
        migrationBuilder.DropTable(
            name: "SYSNotify_History");
    }
}
