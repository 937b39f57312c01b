/*
 * Deletes seeded signal types from REFType, together with their link, permission and history rows,
 * but only for types that no core data row uses. The fixed InternalRef list is turned into a SQL
 * IN list. That list feeds a temp table of qualifying IDs, and every later delete reads from that
 * table. The temp table has to exist for the whole of Up, so the Sql calls must run in order. Down
 * restores nothing.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260930100000_RemoveSignalTypesFromREFType")]
    public partial class RemoveSignalTypesFromREFType : Migration
    {
        // Every InternalRef value for all signal types (subject = 'sig') across all source data
        // files.  Used to scope the cleanup to only types that were seeded as signal types.
        private static readonly string[] _refs =
        {
            "sig-ach",
            "sig-ind-elig-ne",  "sig-ind-elig-meprs",  "sig-ind-elig-uk-status",  "sig-ind-name",  "sig-ind-dob",  "sig-ind-sex",  "sig-ind-race-eth",  "sig-ind-uex",  "sig-ind-email", "sig-ind-phone",
            "sig-ind-egmt-assign-by",  "sig-ind-egmt-category",  "sig-ind-egmt-active-consent",  "sig-ind-egmt-expected-end-consent",  "sig-ind-egmt-last-update",  "sig-ind-egmt-last-update-by",  "sig-ind-egmt-provider",  "sig-ind-egmt-status",  "sig-ind-egmt-status-end-date",  "sig-ind-egmt-status-begin-date",  "sig-ind-egmt-status-reason",  "sig-ind-egmt-event-created",  "sig-ind-egmt-event-created-by",  "sig-ind-egmt-event-signed",  "sig-ind-egmt-event-consent-sent",  "sig-ind-egmt-event-consent-sent-by",  "sig-ind-egmt-event-consent-obtained",  "sig-ind-egmt-event-consent-obtained-by",  "sig-ind-egmt-event-note-send",  "sig-ind-egmt-event-note-signed",  "sig-ind-egmt-event-note-send-back",  "sig-ind-egmt-event-end",
            "sig-ind-proj-intv-type",  "sig-ind-proj-intv-name",  "sig-ind-proj-intv-max-dosage",  "sig-ind-proj-intv-status",  "sig-ind-proj-intv-actual-end",  "sig-ind-proj-intv-expected-end",
            "sig-ind-proj-goal-name", "sig-ind-proj-goal-status", "sig-ind-proj-goal-expected-end", "sig-ind-proj-goal-actual-end",
            "sig-ind-proj-intv-plan-dosage",  "sig-ind-proj-intv-proj-goal",  "sig-ind-proj-intv-status-reason",
            "sig-ind-proj-goal-status-reason",  "sig-ind-proj-intv-psy",  "sig-ind-proj-intv-biopsy",
            // Custom-field signal types
            "sig-ind-cst-coc-gift", "sig-ind-cst-intv-group", "sig-ind-cst-new-or-existing", "sig-ind-cst-initial-training",
            "sig-ind-cst-hid-support", "sig-ind-cst-intv-gift-card", "sig-ind-cst-raffle-ticket",
            "sig-ind-cst-gift-giver", "sig-ind-cst-gift-giver-number",
            "sig-ind-cst-checklist-pbs1-stu-kit", "sig-ind-cst-checklist-pbs1-intv-kit",
            "sig-ind-cst-checklist-pbs2-stu-kit", "sig-ind-cst-checklist-pbs2-intv-kit",
            "sig-ind-cst-intv-sub-training", "sig-ind-cst-intv-gen-training",
            // Signal state/status types
            "sig-ind-egmt-status-btc-consent", "sig-ind-egmt-status-atc-consent",
        };

        /// <summary>
        /// Dependent tables are cleared before REFType itself, and the temp table is dropped last.
        /// If no type qualifies, every delete simply affects zero rows.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ---------------------------------------------------------------
            // 1. Temp table of REFType IDs that are seeded signal types
            //    AND have no usage in any non-history table.
            // ---------------------------------------------------------------
            var refList = string.Join(", ", System.Linq.Enumerable.Select(_refs, r => $"N'{r}'"));

            // A type qualifies only if it meets all of these: its subject is 'sig', its
            // InternalRef is in _refs, and no row in any of the six listed tables has that TypeId.
            // A type used by even one CORInd or REFStatus row is kept, and so are all its links.
            // The IN list is built above: for the refs sig-ach and sig-ind-name it becomes
            // N'sig-ach', N'sig-ind-name', quoted as Unicode literals. This works because every
            // entry is a fixed literal with no quotes in it.
            migrationBuilder.Sql($@"SELECT T.Id INTO #SignalTypes
FROM REFType T
INNER JOIN SECSubject S ON S.Id = T.SubjectId
WHERE S.InternalRef = N'sig'
  AND T.InternalRef IN ({refList})
  AND NOT EXISTS (SELECT 1 FROM CORAch     X WHERE X.TypeId = T.Id)
  AND NOT EXISTS (SELECT 1 FROM CORInd     X WHERE X.TypeId = T.Id)
  AND NOT EXISTS (SELECT 1 FROM COROrg     X WHERE X.TypeId = T.Id)
  AND NOT EXISTS (SELECT 1 FROM CORNote    X WHERE X.TypeId = T.Id)
  AND NOT EXISTS (SELECT 1 FROM AchTarget  X WHERE X.TypeId = T.Id)
  AND NOT EXISTS (SELECT 1 FROM REFStatus  X WHERE X.TypeId = T.Id);");

            // ---------------------------------------------------------------
            // 2. Delete from _History tables that FK-reference live rows that
            //    are about to be deleted, then the live rows.
            // ---------------------------------------------------------------
            migrationBuilder.Sql(@"DELETE H FROM REFTypeToStatus_History H
INNER JOIN REFTypeToStatus L ON L.Id = H.Id
WHERE L.TypeId IN (SELECT Id FROM #SignalTypes);

DELETE FROM REFTypeToStatus WHERE TypeId IN (SELECT Id FROM #SignalTypes);");

            // History rows are found by joining on the live row's Id. That is why they are deleted
            // before the live rows: after the live rows are gone, the join would match nothing. It
            // also means history rows whose live row no longer exists are left untouched.
            migrationBuilder.Sql(@"DELETE H FROM REFTypeToLinkType_History H
INNER JOIN REFTypeToLinkType L ON L.Id = H.Id
WHERE L.TypeId IN (SELECT Id FROM #SignalTypes);

DELETE FROM REFTypeToLinkType WHERE TypeId IN (SELECT Id FROM #SignalTypes);");

            // SECAchByType follows the same history-then-live order.
            // SECRoleToItemTypeToPermissionLevel is deleted directly by TypeId, with no history
            // step.
            migrationBuilder.Sql(@"DELETE H FROM SECAchByType_History H
INNER JOIN SECAchByType L ON L.Id = H.Id
WHERE L.TypeId IN (SELECT Id FROM #SignalTypes);

DELETE FROM SECAchByType WHERE TypeId IN (SELECT Id FROM #SignalTypes);

DELETE FROM SECRoleToItemTypeToPermissionLevel WHERE TypeId IN (SELECT Id FROM #SignalTypes);");

            // ---------------------------------------------------------------
            // 3. Hard-delete REFType_History rows and the REFType rows.
            // ---------------------------------------------------------------
            migrationBuilder.Sql(@"DELETE FROM REFType_History WHERE Id IN (SELECT Id FROM #SignalTypes);

DELETE FROM REFType WHERE Id IN (SELECT Id FROM #SignalTypes);

DROP TABLE #SignalTypes;");
        }

        /// <summary>
        /// Rolling back leaves the deleted types, links and history rows gone. This method
        /// re-creates none of them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Signal types were seed data, not recoverable.
        }
    }
}
