/*
 * Maps CORAchToNoteHistory onto CORAchToNote_History by passing the table name to
 * LinkHistoryMapping, which then calls OnConfigureLinkHistory for the two key columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToNoteHistoryMapping : LinkHistoryMapping<CORAchToNoteHistory>, IAttainStorageMapping
{
    public CORAchToNoteHistoryMapping() : base("CORAchToNote_History") { }

    protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORAchToNoteHistory> builder)
    {
        // Neither key is marked required here, unlike in the live link table, so nullability
        // follows the property types.
        builder.Property(e => e.AchId)
               .HasColumnName("AchId");

        builder.Property(e => e.NoteId)
               .HasColumnName("NoteId");
    }
}
