using Attain.Storage.Logging.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Logging.Mappings
{
    /// <summary>
    /// The API's usage traces (written by DbLog and the log writers' flush, read by the usage,
    /// logs and activity admin screens), shaped like SYSWebUsage plus the frontend and CreatedAt.
    /// </summary>
    [ExportAttribute(typeof(ILogsStorageMapping))]
    public class SYSApiUsageMapping : EvidenceMapping<SYSApiUsage>, ILogsStorageMapping
    {
        protected override void OnConfigureEvidence(EntityTypeBuilder<SYSApiUsage> builder)
        {
            builder.Property(e => e.Layer).HasColumnName("Layer").IsRequired();
            builder.Property(e => e.Component).HasColumnName("Component").IsRequired();
            builder.Property(e => e.Method).HasColumnName("Method").IsRequired();
            builder.Property(e => e.Performance).HasColumnName("Performance").IsRequired();
            builder.Property(e => e.Params).HasColumnName("Params");
            builder.Property(e => e.Frontend).HasColumnName("Frontend");
        }
    }
}
