/*
 * Maps the object history entity to the "CORObject_History" table with the same three data columns
 * as the live object mapping, none of them marked required.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORObjectHistoryMapping : HistoryMapping<CORObjectHistory>, IAttainStorageMapping
    {
        public CORObjectHistoryMapping() : base("CORObject_History")
        {
        }

        protected override void OnConfigureHistory(EntityTypeBuilder<CORObjectHistory> builder)
        {

            // Unlike the live table, Guid gets no unique index here, so several history rows may
            // share one Guid.
            builder.Property(e => e.Guid)
                .HasColumnName("Guid");

            builder.Property(e => e.Type)
                .HasColumnName("Type");

            builder.Property(e => e.Data)
                .HasColumnName("Data");
        }
    }
}
