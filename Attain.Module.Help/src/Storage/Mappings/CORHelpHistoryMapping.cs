/*
 * Maps the history rows of help articles to the CORHelp_History table. The StorageExport attribute
 * tags it under IHelpStorageMapping. It adds the article's text and order columns on top of
 * whatever the shared history mapping sets up.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class CORHelpHistoryMapping : SharedHistoryMapping<CORHelpHistory>, IHelpStorageMapping
{
    public CORHelpHistoryMapping() : base("CORHelp_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<CORHelpHistory> builder)
    {
        // The base configuration runs first, so these property settings are layered onto it.
        base.OnConfigure(builder);
        
        // These columns are not marked required, unlike the live table, so snapshots may hold
        // nulls; lengths match the live columns.
        builder.Property(e => e.Title).HasColumnName(nameof(CORHelpHistory.Title)).HasMaxLength(256);
        builder.Property(e => e.Slug).HasColumnName(nameof(CORHelpHistory.Slug)).HasMaxLength(256);
        builder.Property(e => e.Content).HasColumnName(nameof(CORHelpHistory.Content));
        builder.Property(e => e.Order).HasColumnName(nameof(CORHelpHistory.Order));
    }
}
