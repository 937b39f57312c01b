/*
 * Configures the live suggestion link table on top of VersionableMapping, with both keys NOT NULL
 * and unique as a pair.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToSuggestionMapping : VersionableMapping<CORAchToSuggestion>, IAttainStorageMapping
{
    public CORAchToSuggestionMapping() { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<CORAchToSuggestion> builder)
    {
        builder.Property(e => e.AchId)
               .HasColumnName("AchId")
               .IsRequired();

        builder.Property(e => e.SuggestionId)
               .HasColumnName("SuggestionId")
               .IsRequired();

        // The unique pair index makes the database refuse a duplicate AchId and SuggestionId link.
        // HasFilter(null) keeps any provider default filter off, so all rows are checked, and both
        // parts sort ascending.
        builder.HasIndex(e => new { e.AchId, e.SuggestionId })
               .IsUnique()
               .HasDatabaseName("IX_AchToSuggestionLink")
               .HasFilter(null)
               .IsDescending(false, false);
    }
}
