/*
 * Brings an SQL Server schema into line with the model so that it can run more than once: Up
 * renames a history column, and an index on two tables, only where the old name still exists. It
 * also rebuilds two CORAch indexes as plain non-unique ones. A rename step that finds both names
 * or neither raises error 50000, which stops the migration. Down reverses the changes with
 * ordinary builder calls that assume the state Up leaves.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Attain.Storage;

namespace Attain.Storage.Migrations;

[DbContext(typeof(AttainDbContext))]
[Migration("20260722144543_FixedMappings")]
public partial class FixedMappings : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // COL_LENGTH returns NULL for a missing column. StatusId is renamed to StatusRef only when
        // StatusId alone exists. When StatusRef alone exists, nothing happens.
        migrationBuilder.Sql(
                        @"IF COL_LENGTH(N'dbo.SYSEventOld_History', N'StatusId') IS NOT NULL
BEGIN
    IF COL_LENGTH(N'dbo.SYSEventOld_History', N'StatusRef') IS NOT NULL
        THROW 50000, 'SYSEventOld_History has both StatusId and StatusRef.', 1;

    EXEC sp_rename
        N'dbo.SYSEventOld_History.StatusId',
        N'StatusRef',
        N'COLUMN';
END
ELSE IF COL_LENGTH(N'dbo.SYSEventOld_History', N'StatusRef') IS NULL
    THROW 50000, 'SYSEventOld_History has neither StatusId nor StatusRef.', 1;");

        RenameIndexIfNeeded(migrationBuilder, "CORObject");
        RenameIndexIfNeeded(migrationBuilder, "CORAchToObject");

        MakeIndexNonUniqueIfNeeded(
            migrationBuilder,
            "IX_EndDate",
            "EndDate");

        MakeIndexNonUniqueIfNeeded(
            migrationBuilder,
            "IX_Title",
            "Title");
    }

    private static void RenameIndexIfNeeded(
        MigrationBuilder migrationBuilder,
        string table)
    {
        // The rename runs when IX_CORObject exists and IX_Guid does not. Tables that already have
        // only IX_Guid pass through unchanged.
        migrationBuilder.Sql($@"IF EXISTS
(
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID(N'dbo.{table}')
      AND name = N'IX_CORObject'
)
BEGIN
    IF EXISTS
    (
        SELECT 1
        FROM sys.indexes
        WHERE object_id = OBJECT_ID(N'dbo.{table}')
          AND name = N'IX_Guid'
    )
        THROW 50000, '{table} has both IX_CORObject and IX_Guid.', 1;

    EXEC sp_rename
        N'dbo.{table}.IX_CORObject',
        N'IX_Guid',
        N'INDEX';
END
ELSE IF NOT EXISTS
(
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID(N'dbo.{table}')
      AND name = N'IX_Guid'
)
    THROW 50000, '{table} has neither IX_CORObject nor IX_Guid.', 1;");
    }

    private static void MakeIndexNonUniqueIfNeeded(
        MigrationBuilder migrationBuilder,
        string indexName,
        string column)
    {
        // A unique or filtered index is dropped first. The second check then creates a plain
        // one-column index, or skips creation when a plain index of that name is already present.
        migrationBuilder.Sql($@"IF EXISTS
(
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID(N'dbo.CORAch')
      AND name = N'{indexName}'
      AND (is_unique = 1 OR has_filter = 1)
)
    DROP INDEX [{indexName}] ON [dbo].[CORAch];

IF NOT EXISTS
(
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID(N'dbo.CORAch')
      AND name = N'{indexName}'
)
    CREATE INDEX [{indexName}] ON [dbo].[CORAch] ([{column}]);");
    }

    /// <summary>
    /// The non-unique indexes are dropped first so that their unique versions can be recreated
    /// under the same names at the end.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropIndex(
            name: "IX_EndDate",
            table: "CORAch");

        migrationBuilder.DropIndex(
            name: "IX_Title",
            table: "CORAch");

        migrationBuilder.RenameColumn(
            name: "StatusRef",
            table: "SYSEventOld_History",
            newName: "StatusId");

        migrationBuilder.RenameIndex(
            name: "IX_Guid",
            table: "CORObject",
            newName: "IX_CORObject");

        migrationBuilder.RenameIndex(
            name: "IX_Guid",
            table: "CORAchToObject",
            newName: "IX_CORObject");

        // The filter on IX_EndDate lets any number of rows have a NULL EndDate without breaking
        // uniqueness.
        migrationBuilder.CreateIndex(
            name: "IX_EndDate",
            table: "CORAch",
            column: "EndDate",
            unique: true,
            filter: "[EndDate] IS NOT NULL");

        migrationBuilder.CreateIndex(
            name: "IX_Title",
            table: "CORAch",
            column: "Title",
            unique: true);
    }
}
