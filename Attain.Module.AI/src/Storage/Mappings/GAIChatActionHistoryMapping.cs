/*
 * Maps GAIChatAction history rows to the GAIChatAction_History table. It repeats the live
 * GAIChatAction columns with the same lengths and column types but makes every one nullable. It
 * declares no relationships or indexes, so this mapping sets up no cascade from a session delete
 * to these rows.
 */
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.AI.Storage.Mappings;

[StorageExport(typeof(IAIStorageMapping))]
public class GAIChatActionHistoryMapping : SharedHistoryMapping<GAIChatActionHistory, int>, IAIStorageMapping
{
    public GAIChatActionHistoryMapping()
        : base("GAIChatAction_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<GAIChatActionHistory> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.SessionId)
            .HasColumnName("SessionId")
            .IsRequired(false);

        builder.Property(e => e.WorkspaceId)
            .HasColumnName("WorkspaceId")
            .IsRequired(false);

        builder.Property(e => e.RecordId)
            .HasColumnName("RecordId")
            .IsRequired(false);

        builder.Property(e => e.RecordType)
            .HasColumnName("RecordType")
            .HasMaxLength(64)
            .IsRequired(false);

        builder.Property(e => e.ActionType)
            .HasColumnName("ActionType")
            .HasMaxLength(64)
            .IsRequired(false);

        builder.Property(e => e.Status)
            .HasColumnName("Status")
            .HasMaxLength(64)
            .IsRequired(false);

        builder.Property(e => e.PerformedBy)
            .HasColumnName("PerformedBy")
            .IsRequired(false);

        // nvarchar(max) matches the live ReasonText column, so any reason text the live table
        // holds fits here.
        builder.Property(e => e.ReasonText)
            .HasColumnName("ReasonText")
            .HasColumnType("nvarchar(max)")
            .IsRequired(false);

        builder.Property(e => e.ApprovedBy)
            .HasColumnName("ApprovedBy")
            .IsRequired(false);

        // Explicit datetime2, as in the live mapping, so approval times keep the same range and
        // precision in both tables.
        builder.Property(e => e.ApprovedOn)
            .HasColumnName("ApprovedOn")
            .HasColumnType("datetime2")
            .IsRequired(false);
    }
}
