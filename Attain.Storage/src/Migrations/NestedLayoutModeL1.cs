/*
 * Runs raw SQL through Entity Framework Core migrations to delete the account-setting rows with
 * one InternalRef and then their history rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations
{
    /// <summary>
    /// Removes the nested-width layout-mode setting seeded under InternalRef
    /// <c>nested*layout-mode</c>, together with its history rows.
    /// </summary>
    [DbContext(typeof(AttainDbContext))]
    [Migration("20261007120000_NestedLayoutModeL1")]
    public partial class NestedLayoutModeL1 : Migration
    {
        /// <summary>
        /// History rows are found only by joining to AccountSetting on Id, so they must be deleted
        /// while the matching setting rows still exist. With suppressTransaction false, both
        /// deletes run in the migration's transaction.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Purge the history rows of the deprecated setting before removing the setting itself.
            migrationBuilder.Sql(@"DELETE H FROM AccountSetting_History H
INNER JOIN AccountSetting S ON S.Id = H.Id
WHERE S.InternalRef = N'nested*layout-mode';

DELETE FROM AccountSetting WHERE InternalRef = N'nested*layout-mode';", suppressTransaction: false);
        }

        /// <summary>
        /// Rolling back leaves the deleted rows gone, since nothing here restores them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No-op reversal.
        }
    }
}
