/*
 * Maps the live highlight entity to the SYSHighlight table, keyed on Id, through the versionable
 * base mapping. Every column is marked required, so each one becomes NOT NULL.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSHighlightMapping : VersionableMapping<SYSHighlight>, IAttainStorageMapping
{
    /// <summary>
    /// The table name and key selector go to the base constructor. The matching history mapping
    /// uses SYSHighlight_History with the same column names.
    /// </summary>
    public SYSHighlightMapping() : base(tableName: "SYSHighlight", keyExpression: e => e.Id)
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<SYSHighlight> builder)
    {
        builder.Property(e => e.ProductVersion).HasColumnName("ProductVersion").IsRequired();
        builder.Property(e => e.Active).HasColumnName("Active").IsRequired();
        builder.Property(e => e.MimeType).HasColumnName("MimeType").IsRequired();
        builder.Property(e => e.Highlight).HasColumnName("Highlight").IsRequired();
    }
}
