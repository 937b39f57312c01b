/*
 * Maps REFStatusHistory for the history base mapping with DbItems.REFStatus_History, configuring
 * seven columns named after their properties.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFStatusHistoryMapping : HistoryMapping<REFStatusHistory>, IAttainStorageMapping
{
    public REFStatusHistoryMapping()
        : base(DbItems.REFStatus_History) { }

    /// <summary>
    /// Only Requires is marked required; the other six columns take their nullability from EF Core
    /// conventions. InternalRef, which REFStatusMapping configures, is not configured here.
    /// </summary>
    protected override void OnConfigureHistory(EntityTypeBuilder<REFStatusHistory> builder)
    {
        builder.Property(e => e.Title).HasColumnName(nameof(REFStatusHistory.Title));
        builder.Property(e => e.Color).HasColumnName(nameof(REFStatusHistory.Color));
        builder.Property(e => e.Open).HasColumnName(nameof(REFStatusHistory.Open));
        builder.Property(e => e.Active).HasColumnName(nameof(REFStatusHistory.Active));
        builder.Property(e => e.Default).HasColumnName(nameof(REFStatusHistory.Default));
        builder.Property(e => e.Order).HasColumnName(nameof(REFStatusHistory.Order));
        // Requires is required here, as it is in REFStatusMapping, so a history row whose Requires
        // is null cannot be saved.
        builder.Property(e => e.Requires).HasColumnName(nameof(REFStatusHistory.Requires)).IsRequired();
    }
}
