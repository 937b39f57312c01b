/*
 * Maps the REFSourceType entity to the REFSourceType table, keyed on Id through the base
 * constructor. Title, InternalRef, Active and Order are required, with maximum lengths that match
 * the history table's columns.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Sources.Storage.Mappings
{
    [StorageExport(typeof(ISourcesStorageMapping))]
    public class REFSourceTypeMapping : SharedVersionableMapping<REFSourceType, int>, ISourcesStorageMapping
    {
        public REFSourceTypeMapping() : base("REFSourceType", e => e.Id) { }

        protected override void OnConfigure(EntityTypeBuilder<REFSourceType> builder)
        {
            // The base setup runs first, so the property calls below take effect wherever both
            // configure the same column.
            base.OnConfigure(builder);

            builder.Property(e => e.Title).HasColumnName("Title").HasMaxLength(256).IsRequired();
            builder.Property(e => e.InternalRef).HasColumnName("InternalRef").HasMaxLength(50).IsRequired();
            builder.Property(e => e.Description).HasColumnName("Description").HasMaxLength(1000);
            builder.Property(e => e.Active).HasColumnName("Active").IsRequired();
            builder.Property(e => e.Order).HasColumnName("Order").IsRequired();

            // Unique, so inserting a row, or updating one, to an InternalRef that is already in
            // use fails at the database.
            builder.HasIndex(e => e.InternalRef).IsUnique().HasDatabaseName("IX_REFSourceType_InternalRef");
            builder.HasIndex(e => new { e.Active, e.Order }).HasDatabaseName("IX_REFSourceType_Active_Order");
        }
    }
}
