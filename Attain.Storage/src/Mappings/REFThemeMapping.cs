/*
 * Maps REFTheme to the REFTheme table keyed by Id. It requires InternalRef (at most 20
 * characters), Title, Link, Active and Default, leaves Resource optional, and links each theme to
 * its images.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFThemeMapping : VersionableMapping<REFTheme>, IAttainStorageMapping
{
    public REFThemeMapping() : base("REFTheme", e => e.Id) { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<REFTheme> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef")
            .IsRequired().HasMaxLength(20);

        builder.Property(e => e.Title).HasColumnName("Title").IsRequired();
        builder.Property(e => e.Link).HasColumnName("Link").IsRequired();
        // Resource has no IsRequired call, so whether it may be null follows its property type.
        builder.Property(e => e.Resource).HasColumnName("Resource");
        builder.Property(e => e.Active).HasColumnName("Active").IsRequired();
        builder.Property(e => e.Default).HasColumnName("Default").IsRequired();

        // This is a one-to-many link configured from the theme side. REFThemeImage.ThemeId holds
        // the theme's key, and Theme navigates back from the image.
        builder.HasMany(e => e.Images).WithOne(x => x.Theme)
            .HasForeignKey(x => x.ThemeId);

        // Each InternalRef may belong to only one theme, and a duplicate fails when saved.
        builder.HasIndex(e => e.InternalRef).HasDatabaseName("IX_TheInternalId")
            .IsUnique();
    }
}
