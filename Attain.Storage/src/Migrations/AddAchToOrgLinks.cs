/*
 * Up builds the history table first and then the live link table with its two foreign keys and
 * indexes, and Down removes both tables again. The live table keys each link by an identity Id and
 * refers to CORAch and COROrg. The history table gets its own identity HistoryId and keeps Id as a
 * plain column.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations;

/// <summary>
/// Creates the links of achievements to organisations (CORAchToOrg and its history), which the model
/// maps (and the snapshot holds) but no earlier migration creates.
/// </summary>
[DbContext(typeof(AttainDbContext))]
[Migration("20261218143000_AddAchToOrgLinks")]
public partial class AddAchToOrgLinks :
    Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The history rows have no foreign keys, so they can outlive the linked rows; ChangeType,
        // Hidden and the identity HistoryId appear only here.
        migrationBuilder.CreateTable(
            name: "CORAchToOrg_History",
            columns: table => new
            {
                HistoryId = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                AchId = table.Column<int>(type: "int", nullable: false),
                OrgId = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<int>(type: "int", nullable: false),
                ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                ModifiedBy = table.Column<int>(type: "int", nullable: false),
                ProxyId = table.Column<int>(type: "int", nullable: true),
                ChangeType = table.Column<int>(type: "int", nullable: false),
                Hidden = table.Column<bool>(type: "bit", nullable: false),
                Version = table.Column<int>(type: "int", nullable: false),
                RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                Id = table.Column<int>(type: "int", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CORAchToOrg_History", x => x.HistoryId);
            });

        // CORAchToOrg can only be created once CORAch and COROrg exist, since its foreign keys
        // reference them; RowVersion is a rowversion column that the server stamps.
        migrationBuilder.CreateTable(
            name: "CORAchToOrg",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                AchId = table.Column<int>(type: "int", nullable: false),
                OrgId = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<int>(type: "int", nullable: false),
                ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                ModifiedBy = table.Column<int>(type: "int", nullable: false),
                ProxyId = table.Column<int>(type: "int", nullable: true),
                Version = table.Column<int>(type: "int", nullable: false),
                RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CORAchToOrg", x => x.Id);
                // No onDelete is given, so both keys take the builder's default of no action, and
                // a referenced CORAch or COROrg row cannot be deleted while a link row points at
                // it.
                table.ForeignKey(
                    name: "FK_CORAchToOrg_CORAch_AchId",
                    column: x => x.AchId,
                    principalTable: "CORAch",
                    principalColumn: "Id");
                table.ForeignKey(
                    name: "FK_CORAchToOrg_COROrg_OrgId",
                    column: x => x.OrgId,
                    principalTable: "COROrg",
                    principalColumn: "Id");
            });

        // Unique over AchId and OrgId, so a pair can be linked only once; a second insert of AchId
        // 3 with OrgId 8 would fail.
        migrationBuilder.CreateIndex(
            name: "IX_AchToOrgLink",
            table: "CORAchToOrg",
            columns: new[] { "AchId", "OrgId" },
            unique: true);

        // No separate AchId index is made, since the unique index leads with AchId; this one
        // serves lookups and key checks by OrgId.
        migrationBuilder.CreateIndex(
            name: "IX_CORAchToOrg_OrgId",
            table: "CORAchToOrg",
            column: "OrgId");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Neither table references the other, so the two drops could run in either order.
        migrationBuilder.DropTable(
            name: "CORAchToOrg");

        migrationBuilder.DropTable(
            name: "CORAchToOrg_History");
    }
}
