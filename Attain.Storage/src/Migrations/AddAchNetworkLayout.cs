/*
 * Adds storage for network layouts: an AchNetwork table with a history twin, node and edge tables
 * that each belong to one network through a required NetworkId, and two flag columns on
 * REFFavorite and its history. Up creates AchNetwork before its nodes and edges because their
 * foreign keys point at it, and Down drops those children before AchNetwork. Both directions end
 * with a raw SQL batch that renames the default favorite setting and retitles one REFFeature row,
 * and each batch undoes the other.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations;

[DbContext(typeof(AttainDbContext))]
[Migration("20261101000000_AddAchNetworkLayout")]
public partial class AddAchNetworkLayout :
    Migration
{
    // Creates what Down drops: the Ach network tables and the REFFavorite network columns, and
    // turns the tile layout favorite and feature title into the network ones that Down turns back.
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The history table has no foreign keys and its own identity HistoryId, keeping Id as a
        // plain column; unlike AchNetwork its Title may be null, it has no Viewport column, and it
        // adds ChangeType and Hidden.
        migrationBuilder.CreateTable(
            name: "AchNetwork_History",
            columns: table => new
            {
                HistoryId = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Id = table.Column<int>(type: "int", nullable: false),
                Title = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                WorkspaceId = table.Column<int>(type: "int", nullable: true),
                Active = table.Column<bool>(type: "bit", nullable: false),
                Settings = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                table.PrimaryKey("PK_AchNetwork_History", x => x.HistoryId);
            });

        // AchNetwork needs CORWorkspace to exist already; Title is required and limited to 200
        // characters, and RowVersion is a rowversion column that the server stamps on each write.
        migrationBuilder.CreateTable(
            name: "AchNetwork",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Title = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                WorkspaceId = table.Column<int>(type: "int", nullable: true),
                Active = table.Column<bool>(type: "bit", nullable: false),
                Settings = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Viewport = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                table.PrimaryKey("PK_AchNetwork", x => x.Id);
                // WorkspaceId is nullable, so a network may have no workspace; with no onDelete
                // given, the key takes the builder's default of no action, so a workspace still
                // named by a network cannot be deleted.
                table.ForeignKey(
                    name: "FK_AchNetwork_CORWorkspace_WorkspaceId",
                    column: x => x.WorkspaceId,
                    principalTable: "CORWorkspace",
                    principalColumn: "Id");
            });

        // Each edge names its network and a link by LinkKind and LinkId; LinkId has no foreign key
        // here, so the database does not check it against any table.
        migrationBuilder.CreateTable(
            name: "AchNetworkEdge",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                NetworkId = table.Column<int>(type: "int", nullable: false),
                LinkKind = table.Column<int>(type: "int", nullable: false),
                LinkId = table.Column<int>(type: "int", nullable: false),
                Stubbed = table.Column<bool>(type: "bit", nullable: false),
                Points = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Style = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                table.PrimaryKey("PK_AchNetworkEdge", x => x.Id);
                // This key also has no action on delete, so a network's edges must be removed
                // before the network.
                table.ForeignKey(
                    name: "FK_AchNetworkEdge_AchNetwork_NetworkId",
                    column: x => x.NetworkId,
                    principalTable: "AchNetwork",
                    principalColumn: "Id");
            });

        // A node is placed at X and Y, stored as float, and points through exactly one of AchId,
        // IndId and OrgId, as the check constraint below enforces.
        migrationBuilder.CreateTable(
            name: "AchNetworkNode",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                NetworkId = table.Column<int>(type: "int", nullable: false),
                AchId = table.Column<int>(type: "int", nullable: true),
                IndId = table.Column<int>(type: "int", nullable: true),
                OrgId = table.Column<int>(type: "int", nullable: true),
                X = table.Column<double>(type: "float", nullable: false),
                Y = table.Column<double>(type: "float", nullable: false),
                Style = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                table.PrimaryKey("PK_AchNetworkNode", x => x.Id);
                // Each CASE adds 1 for a filled id and the sum must be 1. AchId 5 with the others
                // null gives 1 and passes. AchId 5 with OrgId 7 gives 2, and an all-null row gives
                // 0, so both are rejected.
                table.CheckConstraint("CK_AchNetworkNode_OneItem", "(CASE WHEN [AchId] IS NULL THEN 0 ELSE 1 END + CASE WHEN [IndId] IS NULL THEN 0 ELSE 1 END + CASE WHEN [OrgId] IS NULL THEN 0 ELSE 1 END) = 1");
                // Like edges, nodes hold their network's Id; the next three keys tie each id to
                // CORAch, CORInd and COROrg, all with no action on delete.
                table.ForeignKey(
                    name: "FK_AchNetworkNode_AchNetwork_NetworkId",
                    column: x => x.NetworkId,
                    principalTable: "AchNetwork",
                    principalColumn: "Id");
                table.ForeignKey(
                    name: "FK_AchNetworkNode_CORAch_AchId",
                    column: x => x.AchId,
                    principalTable: "CORAch",
                    principalColumn: "Id");
                table.ForeignKey(
                    name: "FK_AchNetworkNode_CORInd_IndId",
                    column: x => x.IndId,
                    principalTable: "CORInd",
                    principalColumn: "Id");
                table.ForeignKey(
                    name: "FK_AchNetworkNode_COROrg_OrgId",
                    column: x => x.OrgId,
                    principalTable: "COROrg",
                    principalColumn: "Id");
            });

        // Serves searches on Active, alone or together with WorkspaceId.
        migrationBuilder.CreateIndex(
            name: "IX_AchNetwork_Active",
            table: "AchNetwork",
            columns: new[] { "Active", "WorkspaceId" });

        // A separate WorkspaceId index is needed, since the composite one above leads with Active
        // and cannot serve lookups by workspace alone.
        migrationBuilder.CreateIndex(
            name: "IX_AchNetwork_WorkspaceId",
            table: "AchNetwork",
            column: "WorkspaceId");

        // Unique over NetworkId, LinkKind and LinkId, so a link appears at most once per network;
        // a second edge with network 2, kind 1 and link 40 would be refused.
        migrationBuilder.CreateIndex(
            name: "IX_AchNetworkEdge_Link",
            table: "AchNetworkEdge",
            columns: new[] { "NetworkId", "LinkKind", "LinkId" },
            unique: true);

        // Unique per network and AchId, filtered to rows where AchId is set: SQL Server treats
        // NULLs as equal in a unique index, so without the filter two IndId or OrgId nodes in one
        // network, both with a null AchId, would collide.
        migrationBuilder.CreateIndex(
            name: "IX_AchNetworkNode_Ach",
            table: "AchNetworkNode",
            columns: new[] { "NetworkId", "AchId" },
            unique: true,
            filter: "[AchId] IS NOT NULL");

        // Plain AchId index for lookups and key checks from CORAch; the unique index above leads
        // with NetworkId.
        migrationBuilder.CreateIndex(
            name: "IX_AchNetworkNode_AchId",
            table: "AchNetworkNode",
            column: "AchId");

        // Same filtered rule for IndId: a CORInd row appears once per network.
        migrationBuilder.CreateIndex(
            name: "IX_AchNetworkNode_Ind",
            table: "AchNetworkNode",
            columns: new[] { "NetworkId", "IndId" },
            unique: true,
            filter: "[IndId] IS NOT NULL");

        // Plain IndId index, as for AchId.
        migrationBuilder.CreateIndex(
            name: "IX_AchNetworkNode_IndId",
            table: "AchNetworkNode",
            column: "IndId");

        // NetworkId index for gathering a network's nodes; edges need no separate one, because
        // their unique index already leads with NetworkId.
        migrationBuilder.CreateIndex(
            name: "IX_AchNetworkNode_Network",
            table: "AchNetworkNode",
            column: "NetworkId");

        // Same filtered rule for OrgId.
        migrationBuilder.CreateIndex(
            name: "IX_AchNetworkNode_Org",
            table: "AchNetworkNode",
            columns: new[] { "NetworkId", "OrgId" },
            unique: true,
            filter: "[OrgId] IS NOT NULL");

        migrationBuilder.CreateIndex(
            name: "IX_AchNetworkNode_OrgId",
            table: "AchNetworkNode",
            column: "OrgId");

        // Both new REFFavorite columns are non-nullable, so existing rows receive the default
        // false.
        migrationBuilder.AddColumn<bool>(
            name: "NetworkActive",
            table: "REFFavorite",
            type: "bit",
            nullable: false,
            defaultValue: false);

        migrationBuilder.AddColumn<bool>(
            name: "NetworkDefault",
            table: "REFFavorite",
            type: "bit",
            nullable: false,
            defaultValue: false);

        // The history table takes the same two columns with the same default, so its rows keep the
        // shape of REFFavorite.
        migrationBuilder.AddColumn<bool>(
            name: "NetworkActive",
            table: "REFFavorite_History",
            type: "bit",
            nullable: false,
            defaultValue: false);

        migrationBuilder.AddColumn<bool>(
            name: "NetworkDefault",
            table: "REFFavorite_History",
            type: "bit",
            nullable: false,
            defaultValue: false);

        // Renames the default favorite setting in AccountDefaultSetting and retitles it, changes
        // the same InternalRef in AccountSetting so both tables carry the new ref, then retitles
        // the REFFeature row whose InternalRef is 6. With suppressTransaction false, the batch
        // runs inside the migration's transaction, and rows with other refs are untouched.
        migrationBuilder
            .Sql("UPDATE [dbo].[AccountDefaultSetting]\r\n" +
                   "SET [InternalRef] = N'ach*fav-default-network', [Title] = N'Default Network Layout Favorite'\r\n" +
                   "WHERE [InternalRef] = N'ach*fav-default-tile';\r\n" +
                   "\r\n" +
                   "UPDATE [dbo].[AccountSetting] SET [InternalRef] = N'ach*fav-default-network' WHERE [InternalRef] = N'ach*fav-default-tile';\r\n" +
                   "\r\n" +
                   "UPDATE [dbo].[REFFeature] SET [Title] = N'Layout Network' WHERE [InternalRef] = 6;",
                   suppressTransaction: false);
    }

    /// <summary>
    /// Down reverses Up: child tables go before AchNetwork because of their foreign keys, the four
    /// flag columns are dropped with their values, and the settings and feature title are renamed
    /// back.
    /// </summary>
    protected override void Down(
        MigrationBuilder migrationBuilder)
    {
        // The history table has no foreign keys, so it can be dropped at any point.
        migrationBuilder
            .DropTable(
                name: "AchNetwork_History");

        // Edges and nodes reference AchNetwork, so both must be dropped before it.
        migrationBuilder
            .DropTable(
                name: "AchNetworkEdge");

        migrationBuilder
            .DropTable(
                name: "AchNetworkNode");

        // AchNetwork is dropped only after its children; CORWorkspace is left as it is.
        migrationBuilder
            .DropTable(
                name: "AchNetwork");

        // The flag values in the favorites and their history are lost here; running Up again
        // restores the columns with false.
        migrationBuilder
            .DropColumn(
                name: "NetworkActive",
                table: "REFFavorite_History");

        migrationBuilder
            .DropColumn(
                name: "NetworkDefault",
                table: "REFFavorite_History");

        migrationBuilder
            .DropColumn(
                name: "NetworkActive",
                table: "REFFavorite");

        migrationBuilder
            .DropColumn(
                name: "NetworkDefault",
                table: "REFFavorite");

        // Runs after the column drops and renames the network setting and title back to the tile
        // ones, also inside the migration's transaction.
        migrationBuilder
            .Sql("UPDATE [dbo].[AccountDefaultSetting]\r\n" +
                   "SET [InternalRef] = N'ach*fav-default-tile', [Title] = N'Default Tile Layout Favorite'\r\n" +
                   "WHERE [InternalRef] = N'ach*fav-default-network';\r\n" +
                   "\r\n" +
                   "UPDATE [dbo].[AccountSetting] SET [InternalRef] = N'ach*fav-default-tile' WHERE [InternalRef] = N'ach*fav-default-network';\r\n" +
                   "\r\n" +
                   "UPDATE [dbo].[REFFeature] SET [Title] = N'Layout Tile' WHERE [InternalRef] = 6;",
                   suppressTransaction: false);
    }
}
