/*
 * Maps SOUSourceToAch history snapshots to the SOUSourceToAch_History table through the
 * SharedHistoryMapping base, and exports the mapping as an ISourcesStorageMapping. Id is required,
 * while SourceId, AchId, LinkType and Notes are optional, so a snapshot can hold nulls. The length
 * limits match the live SOUSourceToAch mapping. No relationships are declared, so history rows
 * have no foreign keys to sources or CORAch records.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.Sources.Storage.Mappings;

[StorageExport(typeof(ISourcesStorageMapping))]
public class SOUSourceToAchHistoryMapping : SharedHistoryMapping<SOUSourceToAchHistory, int>, ISourcesStorageMapping {

    public SOUSourceToAchHistoryMapping() : base("SOUSourceToAch_History") { }


    protected override void OnConfigure(EntityTypeBuilder<SOUSourceToAchHistory> builder) {
        base.OnConfigure(builder);

        builder
            .Property(e => e.Id)
            .HasColumnName("Id")
            .IsRequired();

        builder
            .Property(e => e.SourceId)
            .HasColumnName("SourceId")
            .IsRequired(false);

        builder
            .Property(e => e.AchId)
            .HasColumnName("AchId")
            .IsRequired(false);

        builder
            .Property(e => e.LinkType)
            .HasMaxLength(50)
            .HasColumnName("LinkType")
            .IsRequired(false);

        builder
            .Property(e => e.Notes)
            .HasMaxLength(500)
            .HasColumnName("Notes")
            .IsRequired(false);
        // Indexes
        builder
            .HasIndex(e => e.Id)
            .HasDatabaseName("IX_SOUSourceToAchHistory_Id");
        // Both indexes are non-unique, so the same Id or SourceId can appear in many history rows.
        builder
            .HasIndex(e => e.SourceId)
            .HasDatabaseName("IX_SOUSourceToAchHistory_SourceId");
    }
}
