/*
 * Configures the live note link table on top of VersionableMapping. Both keys are NOT NULL, and
 * the pair is unique, so one AchId and NoteId pair can be stored at most once.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToNoteMapping : VersionableMapping<CORAchToNote>, IAttainStorageMapping
{
    public CORAchToNoteMapping() { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<CORAchToNote> builder)
    {
        builder.Property(e => e.AchId)
               .HasColumnName("AchId")
               .IsRequired();

        builder.Property(e => e.NoteId)
               .HasColumnName("NoteId")
               .IsRequired();

        // HasFilter(null) removes any default filter the provider would add, so the uniqueness
        // check covers every row. IsDescending(false, false) keeps both key parts ascending.
        builder.HasIndex(e => new { e.AchId, e.NoteId })
               .IsUnique()
               .HasDatabaseName("IX_AchToNoteLink")
               .HasFilter(null)
               .IsDescending(false, false);
    }
}
