namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFSuggestionHistoryMapping : HistoryMapping<REFSuggestionHistory>
{
    public REFSuggestionHistoryMapping() : base(DbItems.REFSuggestion_History) { }

    protected override void OnConfigureHistory(EntityTypeBuilder<REFSuggestionHistory> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSuggestionHistory.InternalRef));
        builder.Property(e => e.Title).HasColumnName(nameof(REFSuggestionHistory.Title));
        builder.Property(e => e.Active).HasColumnName(nameof(REFSuggestionHistory.Active));
    }
}
