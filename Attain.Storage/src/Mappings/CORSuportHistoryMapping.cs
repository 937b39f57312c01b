/*
 * Maps the support history entity to "CORSupport_History" with the five data columns of the live
 * support mapping, none marked required, so their nullability follows the property types. The live
 * table's required Account relationship is not configured in this hook.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORSuportHistoryMapping : HistoryMapping<CORSupportHistory>, IAttainStorageMapping
    {
        public CORSuportHistoryMapping() : base("CORSupport_History")
        {
        }

        protected override void OnConfigureHistory(EntityTypeBuilder<CORSupportHistory> builder)
        {

            builder.Property(e => e.Platform)
                .HasColumnName("Platform");

            builder.Property(e => e.Description)
                .HasColumnName("Description");

            builder.Property(e => e.AppLog)
                .HasColumnName("AppLog");

            builder.Property(e => e.CategoryId)
                .HasColumnName("CategoryId");

            builder.Property(e => e.StatusId)
                .HasColumnName("StatusId");
        }
    }
}
