/*
 * Maps review value history to the SYSReviewValue_History table through the history base mapping,
 * holding the value and its field id.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSReviewValueHistoryMapping : HistoryMapping<SYSReviewValueHistory>, IAttainStorageMapping
{
    public SYSReviewValueHistoryMapping() : base("SYSReviewValue_History")
    {
    }

    protected override void OnConfigureHistory(EntityTypeBuilder<SYSReviewValueHistory> builder)
    {
        builder.Property(e => e.Value).HasColumnName("Value");
        // FieldId is a plain column here, and no relationship to the field history is configured.
        builder.Property(e => e.FieldId).HasColumnName("FieldId");
    }
}
