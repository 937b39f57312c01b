/*
 * Maps password reset history to the SYSPasswordReset_History table through the history base
 * mapping, storing the account id, Guid and expiry.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSPasswordResetHistoryMapping : HistoryMapping<SYSPasswordResetHistory>, IAttainStorageMapping
{
    public SYSPasswordResetHistoryMapping() : base("SYSPasswordReset_History")
    {
    }

    protected override void OnConfigureHistory(EntityTypeBuilder<SYSPasswordResetHistory> builder)
    {
        // None of these columns is required here. The live mapping requires AccountId and Expires
        // but leaves Guid optional.
        builder.Property(e => e.AccountId).HasColumnName("AccountId");
        builder.Property(e => e.Guid).HasColumnName("Guid");
        builder.Property(e => e.Expires).HasColumnName("Expires");
    }
}
