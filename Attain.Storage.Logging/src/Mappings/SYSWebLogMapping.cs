/*
 * Maps SYSWebLog's level and message columns through the EvidenceMapping hook and is exported
 * under ILogsStorageMapping.
 */
using Attain.Storage.Logging.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Logging.Mappings
{
    [ExportAttribute(typeof(ILogsStorageMapping))]
    public class SYSWebLogMapping : EvidenceMapping<SYSWebLog>, ILogsStorageMapping
    {
        protected override void OnConfigureEvidence(EntityTypeBuilder<SYSWebLog> builder)
        {
            // Level is capped at 256 characters while Message has no length limit, and both are
            // required columns.
            builder.Property(x => x.Level).HasColumnName("Level").HasMaxLength(256).IsRequired();
            builder.Property(x => x.Message).HasColumnName("Message").IsRequired();
        }
    }
}
