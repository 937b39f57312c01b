/*
 * Maps REFSignalTypeHistory for the history base mapping, passing it DbItems.REFSignalType_History
 * and configuring five columns named after their properties.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFSignalTypeHistoryMapping : HistoryMapping<REFSignalTypeHistory>, IAttainStorageMapping
{
    public REFSignalTypeHistoryMapping()
        : base(DbItems.REFSignalType_History) { }

    /// <summary>
    /// Id is mapped explicitly here, which the other history mappings in this set do not do.
    /// </summary>
    protected override void OnConfigureHistory(EntityTypeBuilder<REFSignalTypeHistory> builder)
    {
        builder.Property(e => e.Id).HasColumnName(nameof(REFSignalTypeHistory.Id));
        // The 50 and 200 character limits match REFSignalTypeMapping, so any InternalRef or Title
        // that fits the live columns also fits these history columns.
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSignalTypeHistory.InternalRef)).HasMaxLength(50);
        builder.Property(e => e.Title).HasColumnName(nameof(REFSignalTypeHistory.Title)).HasMaxLength(200);
        builder.Property(e => e.Description).HasColumnName(nameof(REFSignalTypeHistory.Description));
        builder.Property(e => e.Active).HasColumnName(nameof(REFSignalTypeHistory.Active));
    }
}
