/*
 * Maps SYSDevice through VersionableMapping's parameterless constructor, since no name or selector
 * is passed, and requires Token, Type and SynchronizedAt.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// Entity mapping configuration for trusted devices
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSDeviceMapping : VersionableMapping<SYSDevice>, IAttainStorageMapping
    {
        protected override void OnConfigureVersionable(EntityTypeBuilder<SYSDevice> builder)
        {
            builder.Property(e => e.Token).HasColumnName(nameof(SYSDevice.Token)).IsRequired();
            builder.Property(e => e.Type).HasColumnName(nameof(SYSDevice.Type)).IsRequired();
            // On SQL Server datetime2 covers years from 1 with 100-nanosecond precision, whereas
            // datetime starts in 1753 and rounds to about 3 ms; the history mapping uses the same
            // type.
            builder.Property(e => e.SynchronizedAt).HasColumnName(nameof(SYSDevice.SynchronizedAt)).HasColumnType("datetime2").IsRequired();
        }
    }
}
