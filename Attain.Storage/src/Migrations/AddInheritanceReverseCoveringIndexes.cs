/*
 * Reshapes two nonclustered indexes on inheritance tables on SQL Server, with Up and Down each
 * sending one T-SQL batch through migrationBuilder.Sql. Each batch looks up each index in
 * sys.indexes by name and table before changing it, so a run finds and fixes whatever state the
 * previous run left. Each CREATE INDEX is built as a string and run with sp_executesql, because
 * the ONLINE option comes from a variable that the batch sets at run time.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Attain.Storage.Migrations
{
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260718100000_AddInheritanceReverseCoveringIndexes")]
    public partial class AddInheritanceReverseCoveringIndexes : Migration
    {
        /// <summary>
        /// The batch sets ONLINE = ON only when SERVERPROPERTY('EngineEdition') returns 3, and
        /// ONLINE = OFF otherwise. A missing index is created outright. An index that already
        /// exists is rebuilt with DROP_EXISTING only if its second column is not a key column. For
        /// example, an existing (Ach2Id) index, or (Ach2Id) INCLUDE (Degree), gives
        /// is_included_column = 1 or no row for Degree, so it is rebuilt. Key columns other than
        /// that one, and INCLUDE lists, are not compared. Because suppressTransaction is true, a
        /// failure on the second table leaves the first table's change in place.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Widens CORAchToAch_Inheritance's reverse-derivation index to a
            // covering shape and gives CORIndToInd_Inheritance the analogous
            // covering index, building online where the engine edition allows it.
            migrationBuilder.Sql("DECLARE @online nvarchar(20) =\r\n    CASE WHEN CONVERT(int, SERVERPROPERTY('EngineEdition')) = 3 THEN N'ONLINE = ON' ELSE N'ONLINE = OFF' END;\r\nDECLARE @sql nvarchar(max);\r\n\r\n-- CORAchToAch_Inheritance (Ach2Id, Degree) INCLUDE (Ach1Id, Direction)\r\nIF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_CORAchToAch_Inheritance_Ach2Id'\r\n               AND object_id = OBJECT_ID('dbo.CORAchToAch_Inheritance'))\r\nBEGIN\r\n    SET @sql = N'CREATE NONCLUSTERED INDEX IX_CORAchToAch_Inheritance_Ach2Id\r\n        ON dbo.CORAchToAch_Inheritance (Ach2Id, Degree) INCLUDE (Ach1Id, Direction)\r\n        WITH (' + @online + N');';\r\n    EXEC sp_executesql @sql;\r\nEND\r\nELSE IF NOT EXISTS (\r\n    -- same name exists: is it already the covering shape (Degree as a key column)?\r\n    SELECT 1 FROM sys.indexes i\r\n    JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id\r\n    JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id\r\n    WHERE i.name = 'IX_CORAchToAch_Inheritance_Ach2Id'\r\n      AND i.object_id = OBJECT_ID('dbo.CORAchToAch_Inheritance')\r\n      AND c.name = 'Degree' AND ic.is_included_column = 0)\r\nBEGIN\r\n    SET @sql = N'CREATE NONCLUSTERED INDEX IX_CORAchToAch_Inheritance_Ach2Id\r\n        ON dbo.CORAchToAch_Inheritance (Ach2Id, Degree) INCLUDE (Ach1Id, Direction)\r\n        WITH (DROP_EXISTING = ON, ' + @online + N');';\r\n    EXEC sp_executesql @sql;\r\nEND\r\n\r\n-- CORIndToInd_Inheritance (Ind2Id, Direction) INCLUDE (Ind1Id, Degree)\r\nIF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_CORIndToInd_Inheritance_Ind2Id'\r\n               AND object_id = OBJECT_ID('dbo.CORIndToInd_Inheritance'))\r\nBEGIN\r\n    SET @sql = N'CREATE NONCLUSTERED INDEX IX_CORIndToInd_Inheritance_Ind2Id\r\n        ON dbo.CORIndToInd_Inheritance (Ind2Id, Direction) INCLUDE (Ind1Id, Degree)\r\n        WITH (' + @online + N');';\r\n    EXEC sp_executesql @sql;\r\nEND\r\nELSE IF NOT EXISTS (\r\n    SELECT 1 FROM sys.indexes i\r\n    JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id\r\n    JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id\r\n    WHERE i.name = 'IX_CORIndToInd_Inheritance_Ind2Id'\r\n      AND i.object_id = OBJECT_ID('dbo.CORIndToInd_Inheritance')\r\n      AND c.name = 'Direction' AND ic.is_included_column = 0)\r\nBEGIN\r\n    SET @sql = N'CREATE NONCLUSTERED INDEX IX_CORIndToInd_Inheritance_Ind2Id\r\n        ON dbo.CORIndToInd_Inheritance (Ind2Id, Direction) INCLUDE (Ind1Id, Degree)\r\n        WITH (DROP_EXISTING = ON, ' + @online + N');';\r\n    EXEC sp_executesql @sql;\r\nEND", suppressTransaction: true);
        }

        /// <summary>
        /// The batch rebuilds each index with DROP_EXISTING only when its name exists on the table,
        /// and skips it otherwise, so a missing index stays missing. An index that Up created new
        /// is narrowed to the single key column rather than dropped. The same edition check chooses
        /// ONLINE.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restores the narrow indexes (Ind2Id / Ach2Id alone as the key,
            // no INCLUDE).
            migrationBuilder.Sql("DECLARE @online nvarchar(20) =\r\n    CASE WHEN CONVERT(int, SERVERPROPERTY('EngineEdition')) = 3 THEN N'ONLINE = ON' ELSE N'ONLINE = OFF' END;\r\nDECLARE @sql nvarchar(max);\r\n\r\nIF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_CORAchToAch_Inheritance_Ach2Id'\r\n           AND object_id = OBJECT_ID('dbo.CORAchToAch_Inheritance'))\r\nBEGIN\r\n    SET @sql = N'CREATE NONCLUSTERED INDEX IX_CORAchToAch_Inheritance_Ach2Id\r\n        ON dbo.CORAchToAch_Inheritance (Ach2Id)\r\n        WITH (DROP_EXISTING = ON, ' + @online + N');';\r\n    EXEC sp_executesql @sql;\r\nEND\r\n\r\nIF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_CORIndToInd_Inheritance_Ind2Id'\r\n           AND object_id = OBJECT_ID('dbo.CORIndToInd_Inheritance'))\r\nBEGIN\r\n    SET @sql = N'CREATE NONCLUSTERED INDEX IX_CORIndToInd_Inheritance_Ind2Id\r\n        ON dbo.CORIndToInd_Inheritance (Ind2Id)\r\n        WITH (DROP_EXISTING = ON, ' + @online + N');';\r\n    EXEC sp_executesql @sql;\r\nEND", suppressTransaction: true);
        }
    }
}
