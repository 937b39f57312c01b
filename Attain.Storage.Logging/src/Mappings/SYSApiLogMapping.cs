using Attain.Storage.Logging.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Logging.Mappings
{
    /// <summary>
    /// The API's own log rows (written by DbLog and the log writers' flush, read by the logs and
    /// alerts admin screens), shaped like SYSWebLog plus the frontend that made the request.
    /// </summary>
    [ExportAttribute(typeof(ILogsStorageMapping))]
    public class SYSApiLogMapping : EvidenceMapping<SYSApiLog>, ILogsStorageMapping
    {
        protected override void OnConfigureEvidence(EntityTypeBuilder<SYSApiLog> builder)
        {
            builder.Property(x => x.Level).HasColumnName("Level").HasMaxLength(256).IsRequired();
            builder.Property(x => x.Message).HasColumnName("Message").IsRequired();
            builder.Property(x => x.Frontend).HasColumnName("Frontend");
        }
    }
}
