/*
 * Maps CORAchToSuggestionHistory onto CORAchToSuggestion_History through LinkHistoryMapping, which
 * takes the table name and calls OnConfigureLinkHistory for the two key columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToSuggestionHistoryMapping : LinkHistoryMapping<CORAchToSuggestionHistory>, IAttainStorageMapping
{
    public CORAchToSuggestionHistoryMapping() : base("CORAchToSuggestion_History") { }

    protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORAchToSuggestionHistory> builder)
    {
        // Neither key is required here, while the live table makes both NOT NULL.
        builder.Property(e => e.AchId)
               .HasColumnName("AchId");

        builder.Property(e => e.SuggestionId)
               .HasColumnName("SuggestionId");
    }
}
