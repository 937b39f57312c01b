/*
 * Migration that queues the scripts of two stored procedures on the way up and drops both on the
 * way down. The DbContext and Migration attributes tie it to AttainDbContext. Up and Down each
 * keep their SQL inside the migration transaction.
 */
using Attain.Storage;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations
{
    /// <summary>
    /// Creates the two peer-view procedures that SecurityUtilityService.RecalcPeerViewAccessIfNeededAsync
    /// runs (P_Security_SynchronizePeers, P_Security_RecalculateAccessPeerView), from the embedded scripts
    /// beside the inheritance procedures of SecurityStoredProcedures.
    /// </summary>
    [DbContext(typeof(AttainDbContext))]
    [Migration("20261218090000_SecurityPeerViewProcedures")]
    public partial class SecurityPeerViewProcedures : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This script is queued first. Migration operations run in the order they are added,
            // so this procedure is created before the second one.
            migrationBuilder.Sql(DbMigrationExtensions.ReadSqlScript(this, "dbo.P_Security_SynchronizePeers"), suppressTransaction: false);

            migrationBuilder.Sql(DbMigrationExtensions.ReadSqlScript(this, "dbo.P_Security_RecalculateAccessPeerView"), suppressTransaction: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The procedures are dropped in the reverse of their creation order. IF EXISTS lets
            // the rollback finish when either procedure is already gone.
            migrationBuilder.Sql(
@"DROP PROCEDURE IF EXISTS [dbo].[P_Security_RecalculateAccessPeerView];
DROP PROCEDURE IF EXISTS [dbo].[P_Security_SynchronizePeers];", suppressTransaction: false);
        }
    }
}
