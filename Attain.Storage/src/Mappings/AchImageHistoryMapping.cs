/*
 * Maps the AchImageHistory entity's image bytes, MIME type, size and file name, and passes the
 * name AchImage_History to the base class. Unlike the live image mapping, none of these columns is
 * marked required.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchImageHistoryMapping : HistoryMapping<AchImageHistory>, IAttainStorageMapping
{
    public AchImageHistoryMapping() : base("AchImage_History") { }

    protected override void OnConfigureHistory(EntityTypeBuilder<AchImageHistory> builder)
    {
        Property(e => e.Image).HasColumnName("Image").HasColumnType("image");
        Property(e => e.MimeType).HasColumnName("MimeType");
        Property(e => e.Size).HasColumnName("Size");
        Property(e => e.Filename).HasColumnName("Filename");
    }
}
