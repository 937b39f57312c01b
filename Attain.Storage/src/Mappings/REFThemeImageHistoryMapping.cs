/*
 * Maps REFThemeImageHistory to REFThemeImage_History, naming a column for each of the six image
 * fields that REFThemeImageMapping also maps.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFThemeImageHistoryMapping : HistoryMapping<REFThemeImageHistory>, IAttainStorageMapping
{
    public REFThemeImageHistoryMapping() : base("REFThemeImage_History") { }

    protected override void OnConfigureHistory(EntityTypeBuilder<REFThemeImageHistory> builder)
    {
        // No required flag, length limit or index is set here, so these columns follow the
        // property types. This mapping also gives ThemeId no relationship to a theme.
        Property(e => e.InternalRef).HasColumnName("InternalRef");
        Property(e => e.Image).HasColumnName("Image");
        Property(e => e.ThemeId).HasColumnName("ThemeId");
        Property(e => e.Dimension).HasColumnName("Dimension");
        Property(e => e.FixedValue).HasColumnName("FixedValue");
        Property(e => e.Margin).HasColumnName("Margin");
    }
}
