/*
 * Maps SYSHelp through VersionableMapping's parameterless constructor and requires InternalRef,
 * Content and Format, so every help record must carry all three.
 */
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// Entity mapping configuration for documentation records to help users
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSHelpMapping : VersionableMapping<SYSHelp>, IAttainStorageMapping
    {
        protected override void OnConfigureVersionable(EntityTypeBuilder<SYSHelp> builder)
        {
            // No HasMaxLength is set, so any string column here gets the provider's default size,
            // which is nvarchar(max) on SQL Server.
            builder.Property(e => e.InternalRef).HasColumnName(nameof(SYSHelp.InternalRef)).IsRequired();
            builder.Property(e => e.Content).HasColumnName(nameof(SYSHelp.Content)).IsRequired();
            builder.Property(e => e.Format).HasColumnName(nameof(SYSHelp.Format)).IsRequired();
        }
    }
}
