/*
 * Configures the live signal link table differently from the other link mappings. It declares a
 * relationship to Ach, and it uses plain per-column indexes instead of a unique index on the pair.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToSignalMapping : VersionableMapping<CORAchToSignal>, IAttainStorageMapping
{
    public CORAchToSignalMapping() { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<CORAchToSignal> builder)
    {
        builder.Property(e => e.SignalId)
               .HasColumnName("SignalId")
               .IsRequired();

        builder.Property(e => e.AchId)
               .HasColumnName("AchId")
               .IsRequired();

        // Restrict means deleting an Ach row fails while any link row still points at it.
        // WithMany() leaves Ach without a navigation back to its links.
        builder.HasOne(e => e.Ach)
               .WithMany()
               .HasForeignKey(e => e.AchId)
               .OnDelete(DeleteBehavior.Restrict);

        // Each key gets its own non-unique index, so lookups from either side are indexed, and
        // this mapping does not stop the same pair from being stored twice.
        builder.HasIndex(e => e.SignalId)
                .HasDatabaseName("IX_CORAchToSignal_SignalId");

        builder.HasIndex(e => e.AchId)
                .HasDatabaseName("IX_CORAchToSignal_AchId");
    }
}
