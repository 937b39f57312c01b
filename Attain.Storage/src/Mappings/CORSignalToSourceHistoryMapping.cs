/*
 * Maps history rows of signal-to-source links to "CORSignalToSource_History" through the link
 * history base, storing SignalId and SourceId as plain columns with no required flag, index or
 * relationship configured in this hook.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORSignalToSourceHistoryMapping : LinkHistoryMapping<CORSignalToSourceHistory>, IAttainStorageMapping
    {
        public CORSignalToSourceHistoryMapping() : base("CORSignalToSource_History")
        {
        }

        protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORSignalToSourceHistory> builder)
        {
            builder.Property(e => e.SignalId)
                .HasColumnName("SignalId");

            builder.Property(e => e.SourceId)
                .HasColumnName("SourceId");
        }
    }
}
