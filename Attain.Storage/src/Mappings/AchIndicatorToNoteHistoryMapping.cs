/*
 * Maps AchIndicatorToNoteHistory through the link-history base under the name
 * AchIndicatorToNote_History, recording which indicator and note a link joined. Neither id is
 * marked required, unlike in the live link mapping.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchIndicatorToNoteHistoryMapping : LinkHistoryMapping<AchIndicatorToNoteHistory>, IAttainStorageMapping
{
    public AchIndicatorToNoteHistoryMapping() : base("AchIndicatorToNote_History") { }

    protected override void OnConfigureLinkHistory(EntityTypeBuilder<AchIndicatorToNoteHistory> builder)
    {
        Property(e => e.IndicatorId).HasColumnName("IndicatorId");
        Property(e => e.NoteId).HasColumnName("NoteId");
    }
}
