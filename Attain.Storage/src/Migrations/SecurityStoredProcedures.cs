/*
 * Installs six stored procedures, three for each of the AchToAch and IndToInd groups, when the
 * migration is applied, and removes them when it is reverted. Up gets each procedure's SQL text
 * from DbMigrationExtensions.ReadSqlScript, keyed by this migration and the procedure name. Down
 * drops the same six procedures.
 */
#nullable disable

using Attain.Storage;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations
{
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260721180948_SecurityStoredProcedures")]
    public partial class SecurityStoredProcedures : Migration
    {
        /// <summary>
        /// Each script is its own Sql operation, run in the listed order inside the migration's
        /// transaction, because suppressTransaction is false.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(DbMigrationExtensions.ReadSqlScript(this, "dbo.P_AchToAch_InheritanceRebuild"), suppressTransaction: false);

            migrationBuilder.Sql(DbMigrationExtensions.ReadSqlScript(this, "dbo.P_AchToAch_InheritanceUpdateOnLink"), suppressTransaction: false);

            migrationBuilder.Sql(DbMigrationExtensions.ReadSqlScript(this, "dbo.P_AchToAch_InheritanceUpdateOnUnlink"), suppressTransaction: false);

            // The IndToInd scripts mirror the AchToAch scripts: a rebuild procedure, then one each
            // for the link and unlink updates.
            migrationBuilder.Sql(DbMigrationExtensions.ReadSqlScript(this, "dbo.P_IndToInd_InheritanceRebuild"), suppressTransaction: false);

            migrationBuilder.Sql(DbMigrationExtensions.ReadSqlScript(this, "dbo.P_IndToInd_InheritanceUpdateOnLink"), suppressTransaction: false);

            migrationBuilder.Sql(DbMigrationExtensions.ReadSqlScript(this, "dbo.P_IndToInd_InheritanceUpdateOnUnlink"), suppressTransaction: false);

        }

        /// <summary>
        /// Drops run in the reverse of the Up order in one batch. Because of IF EXISTS, a procedure
        /// that is already missing does not stop the rollback.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(
@"DROP PROCEDURE IF EXISTS [dbo].[P_IndToInd_InheritanceUpdateOnUnlink];
DROP PROCEDURE IF EXISTS [dbo].[P_IndToInd_InheritanceUpdateOnLink];
DROP PROCEDURE IF EXISTS [dbo].[P_IndToInd_InheritanceRebuild];
DROP PROCEDURE IF EXISTS [dbo].[P_AchToAch_InheritanceUpdateOnUnlink];
DROP PROCEDURE IF EXISTS [dbo].[P_AchToAch_InheritanceUpdateOnLink];
DROP PROCEDURE IF EXISTS [dbo].[P_AchToAch_InheritanceRebuild];", suppressTransaction: false);
        }
    }
}
