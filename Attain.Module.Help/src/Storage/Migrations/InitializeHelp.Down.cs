#nullable disable

using Attain.Module.Help.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618

namespace Attain.Module.Help.Storage.Migrations
{
    public partial class InitializeHelp : Migration
    {
        #region migration drivers for this migration
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "__UpdateHistory");

            migrationBuilder.DropTable(
                name: "CORHelp_History");

            migrationBuilder.DropTable(
                name: "CORHelpToTag");

            migrationBuilder.DropTable(
                name: "CORHelpToTag_History");

            migrationBuilder.DropTable(
                name: "HelpCategory_History");

            migrationBuilder.DropTable(
                name: "HelpResource");

            migrationBuilder.DropTable(
                name: "HelpResource_History");

            migrationBuilder.DropTable(
                name: "HelpResourceData_History");

            migrationBuilder.DropTable(
                name: "HelpTag_History");

            migrationBuilder.DropTable(
                name: "HelpVersion_History");

            migrationBuilder.DropTable(
                name: "CORHelp");

            migrationBuilder.DropTable(
                name: "HelpTag");

            migrationBuilder.DropTable(
                name: "HelpResourceData");

            migrationBuilder.DropTable(
                name: "HelpCategory");

            migrationBuilder.DropTable(
                name: "HelpVersion");
        }

        #endregion migration drivers for this migration
    }
}
