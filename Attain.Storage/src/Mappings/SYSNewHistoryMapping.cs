/*
 * Maps the history entity for SYSNew onto the SYSNew_History table through the history base
 * mapping, covering account id, title and receipt.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSNewHistoryMapping : HistoryMapping<SYSNewHistory>, IAttainStorageMapping
{
    public SYSNewHistoryMapping() : base("SYSNew_History")
    {
    }

    protected override void OnConfigureHistory(EntityTypeBuilder<SYSNewHistory> builder)
    {
        // No column is marked required, so each one's nullability follows its property's CLR type
        // rather than the NOT NULL rule used in the live mapping.
        builder.Property(e => e.AccountId).HasColumnName("AccountId");
        builder.Property(e => e.Title).HasColumnName("Title");
        builder.Property(e => e.Receipt).HasColumnName("Receipt");
    }
}
