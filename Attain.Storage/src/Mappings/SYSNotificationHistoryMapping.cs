/*
 * Maps notification history to the SYSNotification_History table through the history base mapping.
 * It is tagged with Export rather than the StorageExport attribute that most sibling mappings here
 * carry.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[Export(typeof(IAttainStorageMapping))]
public class SYSNotificationHistoryMapping : HistoryMapping<SYSNotificationHistory>, IAttainStorageMapping
{
    public SYSNotificationHistoryMapping() : base("SYSNotification_History")
    {
    }

    protected override void OnConfigureHistory(EntityTypeBuilder<SYSNotificationHistory> builder)
    {
        // Unlike the other history mappings in these files, every column here is required. This
        // matches the live notification mapping column for column, so a history row cannot hold
        // nulls the live row could not.
        builder.Property(e => e.IndId).HasColumnName("IndId").IsRequired();
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef").IsRequired();
        builder.Property(e => e.Count).HasColumnName("Count").IsRequired();
        builder.Property(e => e.Date).HasColumnName("Date").IsRequired();
    }
}
