/*
 * Maps SYSAlert through VersionableMapping and marks AccountId, DeviceId and Count as required, so
 * the live table rejects nulls in these columns while the SYSAlert_History mapping of the same
 * columns does not.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// Entity mapping configuration for alert occurrences (deduplication key + count)
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSAlertMapping : VersionableMapping<SYSAlert>, IAttainStorageMapping
    {
        /// <summary>
        /// Passes the name and the Id selector to the base explicitly, where sibling mappings
        /// without a constructor fall back on the base's parameterless one.
        /// </summary>
        public SYSAlertMapping() : base("SYSAlert", e => e.Id) { }

        protected override void OnConfigureVersionable(EntityTypeBuilder<SYSAlert> builder)
        {
            // IsRequired makes the column NOT NULL, so saving a null value here fails.
            builder.Property(e => e.AccountId).HasColumnName(nameof(SYSAlert.AccountId)).IsRequired();
            builder.Property(e => e.DeviceId).HasColumnName(nameof(SYSAlert.DeviceId)).IsRequired();
            builder.Property(e => e.Count).HasColumnName(nameof(SYSAlert.Count)).IsRequired();
        }
    }
}
