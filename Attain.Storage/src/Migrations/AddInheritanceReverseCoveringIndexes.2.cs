/*
 * Swaps the owning-column indexes of InstancePropertyValue, PropertyValue and ReferenceValue for
 * versions with INCLUDE columns under the same index names, and Down puts back the plain ones.
 * Every statement in Up is raw SQL guarded by a sys.indexes lookup, so Up runs whether an index is
 * missing or already present. In both directions the drops run before the creates, because the old
 * and new indexes share a name.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations {
    /// <summary>
    /// Replaces the three narrow ancestor-side inheritance covering indexes with
    /// descendant-side ("reverse") variants carrying descendant columns in the INCLUDE:
    ///
    ///   dbo.InstancePropertyValue(OwningInstanceUid) INCLUDE (MemberUid, StringValue)
    ///   dbo.PropertyValue(OwningInstanceUid)         INCLUDE (ValueId, MemberUid, StringValue)
    ///   dbo.ReferenceValue(OwningInstanceUid)        INCLUDE (ValueId, MemberUid, TargetInstanceUid)
    ///
    /// The MemberUid/StringValue/TargetInstanceUid payloads make the reverse index COVERING,
    /// removing the per-hit clustered-index lookups.
    ///
    /// The relationships themselves are unchanged, so only the indexes are touched;
    /// guard DDL stays raw SQL.
    /// </summary>
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260718100000_AddInheritanceReverseCoveringIndexes")]
    public partial class AddInheritanceReverseCoveringIndexes : Migration {

        /// <summary>
        /// Format with the index name as {0} and the table as {1}. For example,
        /// IX_PropertyValue_OwningInstanceUid and PropertyValue yield a DROP INDEX on
        /// [dbo].[PropertyValue] that runs only if that index exists.
        /// </summary>
        private const string DropMeta =
            "IF EXISTS (SELECT * FROM sys.indexes " +
            "WHERE name = N'{0}' AND object_id = OBJECT_ID(N'[dbo].[{1}]')) " +
            "DROP INDEX [{0}] ON [dbo].[{1}];";

        /// <summary>
        /// Creates the index only when no index of that name exists; FILLFACTOR = 100 fills leaf
        /// pages completely, and ONLINE = OFF keeps the table locked while the index is built.
        /// </summary>
        private const string CreateIpvReverse =
            "IF NOT EXISTS (SELECT * FROM sys.indexes " +
            "WHERE name = N'IX_InstancePropertyValue_OwningInstanceUid' " +
            "AND object_id = OBJECT_ID(N'[dbo].[InstancePropertyValue]')) " +
            "BEGIN SET ANSI_NULLS ON; " +
            "CREATE NONCLUSTERED INDEX [IX_InstancePropertyValue_OwningInstanceUid] ON [dbo].[InstancePropertyValue] " +
            "([OwningInstanceUid] ASC) INCLUDE ([MemberUid], [StringValue]) " +
            "WITH (PAD_INDEX = OFF, FILLFACTOR = 100, SORT_IN_TEMPDB = OFF, " +
            "IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF, ONLINE = OFF, " +
            "ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON); END";

        /// <summary>
        /// Same guard and options as above, with ValueId added to the INCLUDE list.
        /// </summary>
        private const string CreatePvReverse =
            "IF NOT EXISTS (SELECT * FROM sys.indexes " +
            "WHERE name = N'IX_PropertyValue_OwningInstanceUid' " +
            "AND object_id = OBJECT_ID(N'[dbo].[PropertyValue]')) " +
            "BEGIN SET ANSI_NULLS ON; " +
            "CREATE NONCLUSTERED INDEX [IX_PropertyValue_OwningInstanceUid] ON [dbo].[PropertyValue] " +
            "([OwningInstanceUid] ASC) INCLUDE ([ValueId], [MemberUid], [StringValue]) " +
            "WITH (PAD_INDEX = OFF, FILLFACTOR = 100, SORT_IN_TEMPDB = OFF, " +
            "IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF, ONLINE = OFF, " +
            "ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON); END";

        /// <summary>
        /// Here TargetInstanceUid takes the place of StringValue in the INCLUDE list.
        /// </summary>
        private const string CreateRvReverse =
            "IF NOT EXISTS (SELECT * FROM sys.indexes " +
            "WHERE name = N'IX_ReferenceValue_OwningInstanceUid' " +
            "AND object_id = OBJECT_ID(N'[dbo].[ReferenceValue]')) " +
            "BEGIN SET ANSI_NULLS ON; " +
            "CREATE NONCLUSTERED INDEX [IX_ReferenceValue_OwningInstanceUid] ON [dbo].[ReferenceValue] " +
            "([OwningInstanceUid] ASC) INCLUDE ([ValueId], [MemberUid], [TargetInstanceUid]) " +
            "WITH (PAD_INDEX = OFF, FILLFACTOR = 100, SORT_IN_TEMPDB = OFF, " +
            "IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF, ONLINE = OFF, " +
            "ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON); END";

        /// <summary>
        /// The drops have to come first: each create checks only the index name, so if the narrow
        /// index were still there, the guarded CREATE would be skipped and the INCLUDE columns
        /// never added.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder) {
            // Drop the existing indexes; IF EXISTS guards against an environment that never had one.
            migrationBuilder.Sql(string.Format(
                DropMeta, "IX_InstancePropertyValue_OwningInstanceUid", "InstancePropertyValue"));
            migrationBuilder.Sql(string.Format(
                DropMeta, "IX_PropertyValue_OwningInstanceUid", "PropertyValue"));
            migrationBuilder.Sql(string.Format(
                DropMeta, "IX_ReferenceValue_OwningInstanceUid", "ReferenceValue"));

            // Create the descendant-side covering indexes.
            migrationBuilder.Sql(CreateIpvReverse);
            migrationBuilder.Sql(CreatePvReverse);
            migrationBuilder.Sql(CreateRvReverse);
        }

        /// <summary>
        /// Down reuses the guarded drops, then creates the narrow indexes through CreateIndex,
        /// which has no existence check; the drops must run first or those creates would fail on
        /// the duplicate names.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.Sql(string.Format(
                DropMeta, "IX_InstancePropertyValue_OwningInstanceUid", "InstancePropertyValue"));
            migrationBuilder.Sql(string.Format(
                DropMeta, "IX_PropertyValue_OwningInstanceUid", "PropertyValue"));
            migrationBuilder.Sql(string.Format(
                DropMeta, "IX_ReferenceValue_OwningInstanceUid", "ReferenceValue"));

            // Restore the narrow indexes on the owning column.
            migrationBuilder.CreateIndex(
                name: "IX_InstancePropertyValue_OwningInstanceUid",
                schema: "dbo",
                table: "InstancePropertyValue",
                column: "OwningInstanceUid");
            // Single-column index on OwningInstanceUid with no INCLUDE list.
            migrationBuilder.CreateIndex(
                name: "IX_PropertyValue_OwningInstanceUid",
                schema: "dbo",
                table: "PropertyValue",
                column: "OwningInstanceUid");
            // The ReferenceValue index likewise comes back without ValueId, MemberUid and
            // TargetInstanceUid in its INCLUDE list.
            migrationBuilder.CreateIndex(
                name: "IX_ReferenceValue_OwningInstanceUid",
                schema: "dbo",
                table: "ReferenceValue",
                column: "OwningInstanceUid");
        }
    }
}
