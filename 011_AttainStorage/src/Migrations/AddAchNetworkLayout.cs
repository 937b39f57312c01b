using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations;

public partial class AddAchNetworkLayout :
    Migration
{
    protected override void Down(
        MigrationBuilder migrationBuilder)
    {
        migrationBuilder
            .DropTable(
                name: "AchNetwork_History");

        migrationBuilder
            .DropTable(
                name: "AchNetworkEdge");

        migrationBuilder
            .DropTable(
                name: "AchNetworkNode");

        migrationBuilder
            .DropTable(
                name: "AchNetwork");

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
