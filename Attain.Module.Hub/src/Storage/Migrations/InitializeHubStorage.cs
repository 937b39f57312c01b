/*
 * Creates, and on Down removes, two SQL Server tables for links between an action and an
 * attachment: the live link table and a history table of its changes. Up builds the link table
 * with an identity key, audit columns, an optional ProxyId and a Version, then the history table,
 * then a unique index over the pair of ids. Down drops both tables, which also removes the index.
 * Both RowVersion columns are SQL Server rowversion values that the server sets on every write and
 * that EF Core treats as concurrency tokens.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Hub.Storage.Migrations
{
    /// <summary>
    /// Creates the tables of the Hub module (<see cref="HubMigrationsDbContext"/>): the links of the
    /// integration actions to the hub objects and their history, as HubMigrationsDbContextModelSnapshot
    /// describes them (the row version as the rowversion its mappings configure).
    /// </summary>
    [DbContext(typeof(HubMigrationsDbContext))]
    [Migration("20260521004230_InitializeHubStorage")]
    public partial class InitializeHubStorage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Link rows get their key from the identity seed 1, step 1, so inserts must leave Id
            // unset; CreatedBy and ModifiedBy are plain ints with no foreign key declared here.
            migrationBuilder.CreateTable(
                name: "ITGActToAtt",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    AttachmentId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ITGActToAtt", x => x.Id);
                });

            // History rows carry their own identity key HistoryId, while Id is an ordinary int
            // column, so many history rows can hold the same link id; ChangeType and Hidden exist
            // only in this table.
            migrationBuilder.CreateTable(
                name: "ITGActToAtt_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    AttachmentId = table.Column<int>(type: "int", nullable: false),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Id = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ITGActToAtt_History", x => x.HistoryId);
                });

            // The unique index allows one row per ActionId and AttachmentId pair, so inserting the
            // same pair twice fails in the database; it is created after the table it covers.
            migrationBuilder.CreateIndex(
                name: "IX_ActToAttLink",
                table: "ITGActToAtt",
                columns: new[] { "ActionId", "AttachmentId" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This migration declares no foreign key between the two tables, so they can be
            // dropped in either order; dropping the link table also removes IX_ActToAttLink.
            migrationBuilder.DropTable(
                name: "ITGActToAtt");

            migrationBuilder.DropTable(
                name: "ITGActToAtt_History");
        }
    }
}
