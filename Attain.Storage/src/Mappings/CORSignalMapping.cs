/*
 * Configures the live signal entity: type, status and detection time are required, the rest
 * optional. TypeId and StatusId become foreign keys to lookup rows, evidence rows depend on the
 * signal, and achievement and source links are separate entities. The delete rules mean that
 * removing a signal takes its evidence along but is blocked while any links remain.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORSignalMapping : VersionableMapping<CORSignal>, IAttainStorageMapping
    {
        public CORSignalMapping()
        {
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORSignal> builder)
        {
            builder.Property(e => e.TypeId)
                .HasColumnName("TypeId")
                .IsRequired();

            builder.Property(e => e.StatusId)
                .HasColumnName("StatusId")
                .IsRequired();

            builder.Property(e => e.DetectedAt)
                .HasColumnName("DetectedAt")
                .HasColumnType("datetime2")
                .IsRequired();

            builder.Property(e => e.ResolvedAt)
                .HasColumnName("ResolvedAt")
                .HasColumnType("datetime2");

            // Precision 5 with scale 2 makes 999.99 the largest storable value; for example 87.5
            // is stored as 87.50.
            builder.Property(e => e.Confidence)
                .HasColumnName("Confidence")
                .HasPrecision(5, 2);

            builder.Property(e => e.Explanation)
                .HasColumnName("Explanation");

            builder.Property(e => e.SmartExplanation)
                .HasColumnName("SmartExplanation");

            builder.Property(e => e.SmartContext)
                .HasColumnName("SmartContext");

            // WithMany() without an argument means the type entity exposes no collection of
            // signals; Restrict stops a type from being deleted while any signal still points at
            // it, and the status relationship below follows the same rule.
            builder.HasOne(e => e.Type)
                .WithMany()
                .HasForeignKey(e => e.TypeId)
                .OnDelete(DeleteBehavior.Restrict);

            builder.HasOne(e => e.Status)
                .WithMany()
                .HasForeignKey(e => e.StatusId)
                .OnDelete(DeleteBehavior.Restrict);

            // Cascade means deleting a signal also deletes its evidence rows.
            builder.HasMany(e => e.Evidence)
                .WithOne(ev => ev.Signal)
                .HasForeignKey(ev => ev.SignalId)
                .OnDelete(DeleteBehavior.Cascade);

            // Restrict here and on SourceLinks means a signal that still has achievement or source
            // links cannot be deleted until those links are removed first.
            builder.HasMany(e => e.AchievementLinks)
                .WithOne(l => l.Signal)
                .HasForeignKey(l => l.SignalId)
                .OnDelete(DeleteBehavior.Restrict);

            builder.HasMany(e => e.SourceLinks)
                .WithOne(l => l.Signal)
                .HasForeignKey(l => l.SignalId)
                .OnDelete(DeleteBehavior.Restrict);

            builder.HasIndex(e => e.TypeId)
                .HasDatabaseName("IX_CORSignal_TypeId");

            builder.HasIndex(e => e.StatusId)
                .HasDatabaseName("IX_CORSignal_StatusId");

            builder.HasIndex(e => e.DetectedAt)
                .HasDatabaseName("IX_CORSignal_DetectedAt");
        }
    }
}
