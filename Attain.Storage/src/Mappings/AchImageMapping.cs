/*
 * Maps the live AchImage entity through the versionable base class: the image bytes plus their
 * MIME type, size and file name. All four columns are required.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchImageMapping : VersionableMapping<AchImage>, IAttainStorageMapping
{
    public AchImageMapping()
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<AchImage> builder)
    {
        // The SQL Server image column type holds the raw binary payload.
        Property(e => e.Image).HasColumnName("Image").HasColumnType("image").IsRequired();
        Property(e => e.MimeType).HasColumnName("MimeType").IsRequired();
        Property(e => e.Size).HasColumnName("Size").IsRequired();
        Property(e => e.Filename).HasColumnName("Filename").IsRequired();
    }
}
