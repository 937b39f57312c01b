/*
 * Configures the live signal-to-source link: both ids are required and separately indexed so links
 * can be looked up from either side.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORSignalToSourceMapping : VersionableMapping<CORSignalToSource>, IAttainStorageMapping
    {
        public CORSignalToSourceMapping() { }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORSignalToSource> builder)
        {
            builder.Property(e => e.SignalId)
                .HasColumnName("SignalId")
                .IsRequired();

            builder.Property(e => e.SourceId)
                .HasColumnName("SourceId")
                .IsRequired();

            // Neither index is unique and no key on the pair is set here, so the schema alone
            // allows the same signal and source to be linked twice.
            builder.HasIndex(e => e.SignalId)
                .HasDatabaseName("IX_CORSignalToSource_SignalId");

            builder.HasIndex(e => e.SourceId)
                .HasDatabaseName("IX_CORSignalToSource_SourceId");
        }
    }
}
