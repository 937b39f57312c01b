/*
 * Maps review field history to the SYSReviewField_History table through the history base mapping.
 * It lists the same seven columns as the live field mapping, but with no required or default-value
 * settings.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSReviewFieldHistoryMapping : HistoryMapping<SYSReviewFieldHistory>, IAttainStorageMapping
{
    public SYSReviewFieldHistoryMapping() : base("SYSReviewField_History")
    {
    }

    protected override void OnConfigureHistory(EntityTypeBuilder<SYSReviewFieldHistory> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef");
        builder.Property(e => e.Title).HasColumnName("Title");
        builder.Property(e => e.Type).HasColumnName("Type");
        builder.Property(e => e.Active).HasColumnName("Active");
        builder.Property(e => e.Target).HasColumnName("Target");
        // Order is a reserved word in SQL. EF Core delimits identifiers in the SQL it generates,
        // so the column name works unchanged.
        builder.Property(e => e.Order).HasColumnName("Order");
        builder.Property(e => e.Reusable).HasColumnName("Reusable");
    }
}
