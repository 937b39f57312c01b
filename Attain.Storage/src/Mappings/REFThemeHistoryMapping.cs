/*
 * Maps REFThemeHistory to REFTheme_History, naming the Title, Link, Resource, Active and Default
 * columns that REFThemeMapping also gives REFTheme, minus InternalRef.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFThemeHistoryMapping : HistoryMapping<REFThemeHistory>, IAttainStorageMapping
{
    public REFThemeHistoryMapping() : base("REFTheme_History") { }

    protected override void OnConfigureHistory(EntityTypeBuilder<REFThemeHistory> builder)
    {
        // The columns are set through the history base's Property helper, with no required flag or
        // length, so nullability follows each property type.
        Property(e => e.Title).HasColumnName("Title");
        Property(e => e.Link).HasColumnName("Link");
        Property(e => e.Resource).HasColumnName("Resource");
        Property(e => e.Active).HasColumnName("Active");
        Property(e => e.Default).HasColumnName("Default");
    }
}
