/*
 * Maps live GAIChatAction rows to the GAIChatAction table. Every column except the approval pair
 * is required, the RecordType, ActionType and Status texts are capped at 64 characters, each
 * action is tied to its chat session with cascading delete, and four single-column indexes cover
 * session, workspace, record and status lookups.
 */
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.AI.Storage.Mappings;

[StorageExport(typeof(IAIStorageMapping))]
public class GAIChatActionMapping : SharedVersionableMapping<GAIChatAction, int>, IAIStorageMapping
{
    public GAIChatActionMapping()
        : base("GAIChatAction", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<GAIChatAction> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.SessionId)
            .HasColumnName("SessionId")
            .IsRequired();

        builder.Property(e => e.WorkspaceId)
            .HasColumnName("WorkspaceId")
            .IsRequired();

        builder.Property(e => e.RecordId)
            .HasColumnName("RecordId")
            .IsRequired();

        builder.Property(e => e.RecordType)
            .HasColumnName("RecordType")
            .HasMaxLength(64)
            .IsRequired();

        builder.Property(e => e.ActionType)
            .HasColumnName("ActionType")
            .HasMaxLength(64)
            .IsRequired();

        builder.Property(e => e.Status)
            .HasColumnName("Status")
            .HasMaxLength(64)
            .IsRequired();

        builder.Property(e => e.PerformedBy)
            .HasColumnName("PerformedBy")
            .IsRequired();

        builder.Property(e => e.ReasonText)
            .HasColumnName("ReasonText")
            .HasColumnType("nvarchar(max)")
            .IsRequired();

        // ApprovedBy and ApprovedOn are the only optional columns here, so a row can be saved with
        // no approval recorded.
        builder.Property(e => e.ApprovedBy)
            .HasColumnName("ApprovedBy")
            .IsRequired(false);

        builder.Property(e => e.ApprovedOn)
            .HasColumnName("ApprovedOn")
            .HasColumnType("datetime2")
            .IsRequired(false);

        // Deleting a session deletes its actions; no collection of actions is declared on the
        // session side.
        builder.HasOne(e => e.Session)
            .WithMany()
            .HasForeignKey(e => e.SessionId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasIndex(e => e.SessionId)
            .HasDatabaseName("IX_GAIChatAction_ChatSessionId");

        builder.HasIndex(e => e.WorkspaceId)
            .HasDatabaseName("IX_GAIChatAction_WorkspaceId");

        builder.HasIndex(e => e.RecordId)
            .HasDatabaseName("IX_GAIChatAction_RecordId");

        // The 64-character cap on Status is what lets it be an index key, since SQL Server cannot
        // use an nvarchar(max) column as one.
        builder.HasIndex(e => e.Status)
            .HasDatabaseName("IX_GAIChatAction_Status");
    }
}
