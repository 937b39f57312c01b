/*
 * Maps REFThemeImage to the REFThemeImage table keyed by Id. All six mapped properties are
 * required, and InternalRef is limited to 255 characters.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFThemeImageMapping : VersionableMapping<REFThemeImage>, IAttainStorageMapping
{
    public REFThemeImageMapping() : base("REFThemeImage", e => e.Id) { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<REFThemeImage> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef").IsRequired().HasMaxLength(255);
        // REFThemeMapping uses ThemeId as the foreign key behind REFTheme.Images. Because it is
        // required, every image row must name a theme.
        builder.Property(e => e.ThemeId).HasColumnName("ThemeId").IsRequired();
        builder.Property(e => e.Image).HasColumnName("Image").IsRequired();
        builder.Property(e => e.Dimension).HasColumnName("Dimension").IsRequired();
        builder.Property(e => e.FixedValue).HasColumnName("FixedValue").IsRequired();
        builder.Property(e => e.Margin).HasColumnName("Margin").IsRequired();

        // The composite unique index lets one InternalRef repeat across themes but not within one
        // theme. For example, logo with theme 1 and logo with theme 2 both save, but a second logo
        // with theme 1 fails.
        builder.HasIndex(e => new { e.InternalRef, e.ThemeId }).HasDatabaseName("IX_InternalRefThemeId")
            .IsUnique();
    }
}
