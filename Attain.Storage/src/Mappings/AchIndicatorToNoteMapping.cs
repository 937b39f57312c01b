/*
 * Maps the live link between an indicator and a note. Both ids are required, and any given pair
 * can be stored only once.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchIndicatorToNoteMapping : VersionableMapping<AchIndicatorToNote>, IAttainStorageMapping
{
    public AchIndicatorToNoteMapping()
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<AchIndicatorToNote> builder)
    {
        Property(e => e.IndicatorId).HasColumnName("IndicatorId").IsRequired();
        Property(e => e.NoteId).HasColumnName("NoteId").IsRequired();

        // The unique index rejects a second row with the same IndicatorId and NoteId.
        // HasFilter(null) keeps any filter off the index, and both key columns are ascending.
        HasIndex(
            e => new { e.IndicatorId, e.NoteId })
            .HasDatabaseName("IX_IndicatorToNoteLink")
            .IsUnique(true)
            .HasFilter(null)
            .IsDescending(false, false);
    }
}
