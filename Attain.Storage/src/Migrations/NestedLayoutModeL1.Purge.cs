/*
 * EF Core migration that deletes one AccountSetting row, matched by InternalRef, along with its
 * history rows; rolling it back restores nothing.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Attain.Storage.Migrations
{
    /// <summary>
    /// Purges the nested-form layout-mode AccountSetting row together with its history.
    /// </summary>
    [DbContext(typeof(AttainDbContext))]
    [Migration("20261007120000_NestedLayoutModeL1")]
    public partial class NestedLayoutModeL1 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // History rows go first because they are found by joining to the setting row, so
            // deleting the setting first would leave them behind.
            migrationBuilder.Sql("DELETE H FROM AccountSetting_History H\nINNER JOIN AccountSetting S ON S.Id = H.Id\nWHERE S.InternalRef = N'nested*layout-mode';\n\nDELETE FROM AccountSetting WHERE InternalRef = N'nested*layout-mode';");
        }

        /// <summary>
        /// Left empty, so the deleted rows stay gone after a rollback.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
