/*
 * Maps SYSWebUsage columns through the EvidenceMapping hook and is exported under
 * ILogsStorageMapping like the other logs mappings.
 */
using Attain.Storage.Logging.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Logging.Mappings
{
    [ExportAttribute(typeof(ILogsStorageMapping))]
    public class SYSWebUsageMapping : EvidenceMapping<SYSWebUsage>, ILogsStorageMapping
    {
        protected override void OnConfigureEvidence(EntityTypeBuilder<SYSWebUsage> builder)
        {
            builder.Property(e => e.Layer).HasColumnName("Layer").IsRequired();
            builder.Property(e => e.Component).HasColumnName("Component").IsRequired();
            builder.Property(e => e.Method).HasColumnName("Method").IsRequired();
            builder.Property(e => e.Performance).HasColumnName("Performance").IsRequired();
            // Params is the only column without IsRequired, so it stays nullable and rows without
            // parameters can be stored.
            builder.Property(e => e.Params).HasColumnName("Params");
        }
    }
}
