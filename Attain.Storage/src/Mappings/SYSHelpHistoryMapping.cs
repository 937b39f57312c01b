/*
 * Maps SYSHelpHistory onto SYSHelp_History and names the InternalRef, Content and Format columns
 * after their properties; unlike SYSHelpMapping, it marks none of them required, so their
 * nullability follows the property types.
 */
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// History version: SYSHelp - Entity mapping configuration for documentation records to help users
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSHelpHistoryMapping() : HistoryMapping<SYSHelpHistory>("SYSHelp_History"), IAttainStorageMapping
    {
        protected override void OnConfigureHistory(EntityTypeBuilder<SYSHelpHistory> builder)
        {
            // These column names must stay equal to those in SYSHelpMapping, and nameof gives both
            // the same names.
            builder.Property(e => e.InternalRef).HasColumnName(nameof(SYSHelpHistory.InternalRef));
            builder.Property(e => e.Content).HasColumnName(nameof(SYSHelpHistory.Content));
            builder.Property(e => e.Format).HasColumnName(nameof(SYSHelpHistory.Format));
        }
    }
}
