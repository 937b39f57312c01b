/*
 * Maps SOUArtifactAccessLog rows to the SOUArtifactAccessLog table, with each row tied to one
 * artifact through ArtifactId. The relationship is also registered from the log side, which fills
 * the artifact's AccessLogs collection. Three single-column indexes cover lookups by artifact, by
 * access time and by account.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Sources.Storage.Mappings
{
    [StorageExport(typeof(ISourcesStorageMapping))]
    public class SOUArtifactAccessLogMapping : SharedVersionableMapping<SOUArtifactAccessLog, int>, ISourcesStorageMapping
    {
        public SOUArtifactAccessLogMapping() : base("SOUArtifactAccessLog", e => e.Id) { }

        protected override void OnConfigure(EntityTypeBuilder<SOUArtifactAccessLog> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.ArtifactId).HasColumnName("ArtifactId").IsRequired();
            // AccountId has no IsRequired call, so whether it may be null follows the property's
            // type.
            builder.Property(e => e.AccountId).HasColumnName("AccountId");
            builder.Property(e => e.Action).HasColumnName("Action").HasMaxLength(100).IsRequired();
            // Pinned to SQL Server's datetime2, which has a wider range and finer precision than
            // datetime.
            builder.Property(e => e.AccessedAt).HasColumnName("AccessedAt").HasColumnType("datetime2").IsRequired();
            builder.Property(e => e.Success).HasColumnName("Success").IsRequired();
            builder.Property(e => e.RemoteIp).HasColumnName("RemoteIp").HasMaxLength(50);
            builder.Property(e => e.UserAgent).HasColumnName("UserAgent").HasMaxLength(500);
            builder.Property(e => e.Note).HasColumnName("Note").HasMaxLength(2000);

            // Cascade: deleting an artifact deletes all of its access log rows along with it.
            builder.HasOne(e => e.Artifact)
                   .WithMany(a => a.AccessLogs)
                   .HasForeignKey(e => e.ArtifactId)
                   .OnDelete(DeleteBehavior.Cascade);

            builder.HasIndex(e => e.ArtifactId).HasDatabaseName("IX_SOUArtifactAccessLog_ArtifactId");
            builder.HasIndex(e => e.AccessedAt).HasDatabaseName("IX_SOUArtifactAccessLog_AccessedAt");
            builder.HasIndex(e => e.AccountId).HasDatabaseName("IX_SOUArtifactAccessLog_AccountId");
        }
    }
}
