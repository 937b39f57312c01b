/*
 * Maps the highlight history entity onto the SYSHighlight_History table through the history base
 * mapping. It names the same four columns that the live highlight mapping uses.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSHighlightHistoryMapping : HistoryMapping<SYSHighlightHistory>, IAttainStorageMapping
{
    public SYSHighlightHistoryMapping() : base("SYSHighlight_History")
    {
    }

    protected override void OnConfigureHistory(EntityTypeBuilder<SYSHighlightHistory> builder)
    {
        // Unlike the live mapping, none of these columns is marked required here, so each column's
        // nullability follows EF Core conventions for its property's CLR type.
        builder.Property(e => e.ProductVersion).HasColumnName("ProductVersion");
        builder.Property(e => e.Active).HasColumnName("Active");
        builder.Property(e => e.MimeType).HasColumnName("MimeType");
        builder.Property(e => e.Highlight).HasColumnName("Highlight");
    }
}
