/*
 * Maps the signal history entity to "CORSignal_History" with the same eight data columns as the
 * live signal mapping. Column types and precision match the live table, but nothing is marked
 * required, and this hook configures no relationships or indexes.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORSignalHistoryMapping : HistoryMapping<CORSignalHistory>, IAttainStorageMapping
    {
        public CORSignalHistoryMapping() : base("CORSignal_History")
        {
        }

        protected override void OnConfigureHistory(EntityTypeBuilder<CORSignalHistory> builder)
        {

            builder.Property(e => e.TypeId)
                .HasColumnName("TypeId");

            builder.Property(e => e.StatusId)
                .HasColumnName("StatusId");

            builder.Property(e => e.DetectedAt)
                .HasColumnName("DetectedAt")
                .HasColumnType("datetime2");

            builder.Property(e => e.ResolvedAt)
                .HasColumnName("ResolvedAt")
                .HasColumnType("datetime2");

            // Precision 5 and scale 2 allow at most 999.99, the same range as the live Confidence
            // column.
            builder.Property(e => e.Confidence)
                .HasColumnName("Confidence")
                .HasPrecision(5, 2);

            builder.Property(e => e.Explanation)
                .HasColumnName("Explanation");

            builder.Property(e => e.SmartExplanation)
                .HasColumnName("SmartExplanation");

            builder.Property(e => e.SmartContext)
                .HasColumnName("SmartContext");
        }
    }
}
