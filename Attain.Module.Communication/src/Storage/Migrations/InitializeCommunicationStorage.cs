/*
 * Tears down the communication storage schema when this migration is rolled back, dropping each
 * schedule, event-link, timeframe and settings table along with its history table. Entity
 * Framework Core runs the drops in the order written.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Communication.Storage.Migrations;

public partial class InitializeCommunicationStorage : Migration
{
    /// <summary>
    /// Dropping a table deletes its rows, so rolling back loses all stored schedules and settings.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "COMSchedule_History");

        migrationBuilder.DropTable(
            name: "COMScheduleToEvent");

        migrationBuilder.DropTable(
            name: "COMScheduleToEvent_History");

        migrationBuilder.DropTable(
            name: "COMSettingAccount_History");

        migrationBuilder.DropTable(
            name: "COMSettingAccountToRange");

        migrationBuilder.DropTable(
            name: "COMSettingAccountToRange_History");

        migrationBuilder.DropTable(
            name: "COMSettingOrganization");

        migrationBuilder.DropTable(
            name: "COMSettingOrganization_History");

        migrationBuilder.DropTable(
            name: "COMSettingSite");

        migrationBuilder.DropTable(
            name: "COMSettingSite_History");

        migrationBuilder.DropTable(
            name: "COMTimeframe");

        migrationBuilder.DropTable(
            name: "COMTimeframe_History");

        // These two go last, after the link tables that pair them with events and ranges; if any
        // remaining table still referenced them through a foreign key, SQL Server would reject the
        // earlier drop.
        migrationBuilder.DropTable(
            name: "COMSchedule");

        migrationBuilder.DropTable(
            name: "COMSettingAccount");
    }
}
