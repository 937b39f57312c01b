/*
 * Maps REFSuggestionHistory for the history base mapping with DbItems.REFSuggestion_History,
 * adding InternalRef, Title and Active columns named after their properties.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFSuggestionHistoryMapping : HistoryMapping<REFSuggestionHistory>, IAttainStorageMapping
{
    public REFSuggestionHistoryMapping() : base(DbItems.REFSuggestion_History) { }

    /// <summary>
    /// No IsRequired, length limit or index is set here, so the 60-character limit and the
    /// uniqueness from REFSuggestionMapping do not apply to these columns.
    /// </summary>
    protected override void OnConfigureHistory(EntityTypeBuilder<REFSuggestionHistory> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSuggestionHistory.InternalRef));
        builder.Property(e => e.Title).HasColumnName(nameof(REFSuggestionHistory.Title));
        builder.Property(e => e.Active).HasColumnName(nameof(REFSuggestionHistory.Active));
    }
}
