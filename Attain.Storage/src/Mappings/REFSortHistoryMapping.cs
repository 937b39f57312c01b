/*
 * Maps REFSortHistory for the history base mapping with DbItems.REFSort_History, adding the
 * InternalRef, Title, Order, Active and Default columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFSortHistoryMapping : HistoryMapping<REFSortHistory>, IAttainStorageMapping
{
    public REFSortHistoryMapping() : base(DbItems.REFSort_History) { }

    /// <summary>
    /// These mirror REFSortMapping's columns, but without IsRequired and without the unique index
    /// declared there. Their nullability therefore follows EF Core conventions.
    /// </summary>
    protected override void OnConfigureHistory(EntityTypeBuilder<REFSortHistory> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSortHistory.InternalRef));
        builder.Property(e => e.Title).HasColumnName(nameof(REFSortHistory.Title));
        builder.Property(e => e.Order).HasColumnName(nameof(REFSortHistory.Order));
        builder.Property(e => e.Active).HasColumnName(nameof(REFSortHistory.Active));
        builder.Property(e => e.Default).HasColumnName(nameof(REFSortHistory.Default));
    }
}
