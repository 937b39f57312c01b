/*
 * Creates the Schedule and SchedulePhase tables by running one raw SQL batch in an Entity
 * Framework Core migration. Each CREATE TABLE is guarded by an INFORMATION_SCHEMA check on the dbo
 * schema, so a table that already exists is left alone and the batch can run against a database
 * that already has either table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations
{
    /// <inheritdoc />
    public partial class IntializeStorage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Schedule is created first because SchedulePhase.ScheduleId is a foreign key to
            // Schedule(Id). That key is nullable, so a phase row may have no schedule. The
            // existence checks look only at table names, so an existing table with other columns
            // is not altered. Schedule.IsForever has no default, so every insert into Schedule
            // must supply it.
            migrationBuilder.Sql("\r\nIF (NOT EXISTS (SELECT *\r\n                 FROM INFORMATION_SCHEMA.TABLES\r\n                 WHERE TABLE_SCHEMA = 'dbo'\r\n                 AND  TABLE_NAME = 'Schedule'))\r\n            Begin\r\nCREATE TABLE Schedule (\r\n           Id INT IDENTITY(1,1) PRIMARY KEY, --auto-incrementing ID column.\r\n           Name NVARCHAR(MAX) NULL,    --store strings.\r\n           IsWeb BIT NOT NULL DEFAULT 0,     --not null, default zero.\r\n         -- Scheduled fields\r\n\t         [When] DATETIME2(6) NULL,\r\n           Day_Interval  INT NULL,\r\n           Week_Interval INT NULL,\r\n    -- Chron Fields\r\n\t         DayOfTheWeek INT NULL,\r\n           Month INT NULL,\r\n           NthWeek INT NULL,\r\n   --Once Field\r\n\t         Date DATETIME2 NULL, \r\n    --frequency Field\r\n\t         IsForever BIT NOT NULL\r\n)\r\nEND \r\n\r\nIF (NOT EXISTS (SELECT *\r\n                 FROM INFORMATION_SCHEMA.TABLES\r\n                 WHERE TABLE_SCHEMA = 'dbo'\r\n                 AND  TABLE_NAME = 'SchedulePhase'))\r\n            Begin\r\nCREATE TABLE SchedulePhase (\r\n\tID INT IDENTITY(1,1) PRIMARY KEY,\r\n\tScheduleId INT NULL REFERENCES Schedule(Id),   --Lets us know what schedule the phase is for if its null that means the phase isnt attached to a schedule\r\n    IsWeb BIT NOT NULL DEFAULT 0,     --not null, default zero.\r\n\t--time\r\n    --Day_Interval  INT NULL,\r\n    --Week_Interval INT NULL,\r\n    --Everynight uses none  \r\n    --EveryXDay  uses Day_Interval\r\n    --EveryXWeek uses Week_Interval\r\n    [When] DATETIME2(6) NULL,\r\n    --\r\n    --Chron\r\n    DayOfTheWeek INT NULL,\r\n    Month INT NULL,\r\n    NthWeek INT NULL,\r\n\r\n\tDay_Interval  INT NULL,\r\n    Week_Interval INT NULL,\r\n\t--\r\n    --Every Day\r\n    --None\r\n    --Specific Days\r\n    --DayOfTheWeek\r\n    --EveryNthDayOfTheWeek\r\n    --NthWeek\r\n    --Every Month\r\n    --[When]\r\n    --Every Month Specific Day\r\n    --[When]\r\n    --Every X Month and Day\r\n    --[When]\r\n    --Every X Month \r\n    --DayOfTheWeek\r\n    --Month\r\n    --Every Nth Month\r\n    --DayOfTheWeek\r\n    --NthWeek\r\n    --Month\r\n\r\n)\r\n\r\nEND\r\n\r\n\r\n");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
