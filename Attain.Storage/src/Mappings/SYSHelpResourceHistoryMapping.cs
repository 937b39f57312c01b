/*
 * Maps SYSHelpResourceHistory onto SYSHelpResource_History, naming the Data, MimeType, Size and
 * InternalRef columns after their properties and storing Data in a SQL Server image column.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSHelpResourceHistoryMapping() : HistoryMapping<SYSHelpResourceHistory>("SYSHelpResource_History"), IAttainStorageMapping
    {
        protected override void OnConfigureHistory(EntityTypeBuilder<SYSHelpResourceHistory> builder)
        {
            // image is SQL Server's legacy binary type and holds up to 2^31-1 bytes per value, so
            // Data is stored as a byte payload.
            builder.Property(e => e.Data).HasColumnName(nameof(SYSHelpResourceHistory.Data)).HasColumnType("image");
            builder.Property(e => e.MimeType).HasColumnName(nameof(SYSHelpResourceHistory.MimeType));
            builder.Property(e => e.Size).HasColumnName(nameof(SYSHelpResourceHistory.Size));
            builder.Property(e => e.InternalRef).HasColumnName(nameof(SYSHelpResourceHistory.InternalRef));
        }
    }
}
