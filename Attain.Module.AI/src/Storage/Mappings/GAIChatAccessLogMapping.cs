/*
 * Maps GAIChatAccessLog rows to the GAIChatAccessLog table. Each row must name a session, a
 * message, a system prompt, a deployment name of up to 256 characters and the access time. The
 * three ids are foreign keys declared with Restrict deletes, and separate indexes cover session,
 * message and access time.
 */
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.AI.Storage.Mappings;

[StorageExport(typeof(IAIStorageMapping))]
public class GAIChatAccessLogMapping : SharedVersionableMapping<GAIChatAccessLog, int>, IAIStorageMapping
{
    public GAIChatAccessLogMapping()
        : base("GAIChatAccessLog", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<GAIChatAccessLog> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.SessionId)
            .HasColumnName("SessionId")
            .IsRequired();

        builder.Property(e => e.MessageId)
            .HasColumnName("MessageId")
            .IsRequired();

        builder.Property(e => e.SystemPromptId)
            .HasColumnName("SystemPromptId")
            .IsRequired();

        builder.Property(e => e.DeploymentName)
            .HasColumnName("DeploymentName")
            .HasMaxLength(256)
            .IsRequired();

        // datetime2 keeps the full DateTime range and the sub-second precision that SQL Server's
        // datetime type lacks.
        builder.Property(e => e.AccessedAt)
            .HasColumnName("AccessedAt")
            .HasColumnType("datetime2")
            .IsRequired();

        // With Restrict on this and the next two relationships, a session, message or system
        // prompt that still has access-log rows cannot be deleted; those rows must be removed
        // first, and nothing in this mapping removes them.
        builder.HasOne(e => e.Session)
            .WithMany()
            .HasForeignKey(e => e.SessionId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasOne(e => e.Message)
            .WithMany()
            .HasForeignKey(e => e.MessageId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasOne(e => e.SystemPrompt)
            .WithMany()
            .HasForeignKey(e => e.SystemPromptId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasIndex(e => e.SessionId)
            .HasDatabaseName("IX_GAIChatAccessLog_SessionId");

        builder.HasIndex(e => e.MessageId)
            .HasDatabaseName("IX_GAIChatAccessLog_MessageId");

        builder.HasIndex(e => e.AccessedAt)
            .HasDatabaseName("IX_GAIChatAccessLog_AccessedAt");
    }
}
