/*
 * Maps SignalEvidence through VersionableMapping's parameterless constructor and requires all five
 * columns. It ties TypeId to a Type row with Restrict, so deleting a Type that evidence still uses
 * fails instead of cascading. It also indexes SignalId, TypeId and the RefTable/RefId pair, while
 * RefTable and RefId carry no foreign key, so the database does not check their values against any
 * table.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// Entity mapping configuration for Evidence records supporting Signals
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SignalEvidenceMapping : VersionableMapping<SignalEvidence>, IAttainStorageMapping
    {
        protected override void OnConfigureVersionable(EntityTypeBuilder<SignalEvidence> builder)
        {
            // SignalId gets an index below but no relationship, so this mapping adds no foreign
            // key constraint on its values.
            builder.Property(e => e.SignalId)
                .HasColumnName(nameof(SignalEvidence.SignalId))
                .IsRequired();

            builder.Property(e => e.TypeId)
                .HasColumnName(nameof(SignalEvidence.TypeId))
                .IsRequired();

            // The 100-character cap also lets RefTable be a key of the composite index below; on
            // SQL Server an nvarchar(max) column cannot be an index key.
            builder.Property(e => e.RefTable)
                .HasColumnName(nameof(SignalEvidence.RefTable))
                .HasMaxLength(100)
                .IsRequired();

            builder.Property(e => e.RefId)
                .HasColumnName(nameof(SignalEvidence.RefId))
                .IsRequired();

            builder.Property(e => e.Reason)
                .HasColumnName(nameof(SignalEvidence.Reason))
                .IsRequired();

            // Configure relationships
            builder.HasOne(e => e.Type)
                .WithMany()
                .HasForeignKey(e => e.TypeId)
                .OnDelete(DeleteBehavior.Restrict);

            // Configure indexes
            builder.HasIndex(e => e.SignalId)
                .HasDatabaseName("IX_SignalEvidence_SignalId");

            // Indexing TypeId also speeds the reference check the database runs under the Restrict
            // rule when a Type row is deleted.
            builder.HasIndex(e => e.TypeId)
                .HasDatabaseName("IX_SignalEvidence_TypeId");

            // Column order matters: queries filtering on RefTable, or on RefTable and RefId, can
            // seek this index, while a filter on RefId alone cannot seek it.
            builder.HasIndex(e => new { e.RefTable, e.RefId })
                .HasDatabaseName("IX_SignalEvidence_RefTable_RefId");
        }
    }
}
