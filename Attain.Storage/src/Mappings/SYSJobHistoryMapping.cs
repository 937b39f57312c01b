/*
 * Maps the job history entity to the SYSJob_History table through the history base mapping, adding
 * the title, schedule and active columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSJobHistoryMapping : HistoryMapping<SYSJobHistory>, IAttainStorageMapping
{
    public SYSJobHistoryMapping() : base("SYSJob_History")
    {
    }

    protected override void OnConfigureHistory(EntityTypeBuilder<SYSJobHistory> builder)
    {
        // None of these columns has an IsRequired call, whereas the live job mapping makes the
        // same three NOT NULL.
        builder.Property(e => e.Title).HasColumnName("Title");
        builder.Property(e => e.Schedule).HasColumnName("Schedule");
        builder.Property(e => e.Active).HasColumnName("Active");
    }
}
