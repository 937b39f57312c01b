/*
 * Maps SYSEventOldHistory onto SYSEventOld_History without HasColumnName calls, so each configured
 * column takes its property name by convention. It repeats SYSEventOldMapping's required flags and
 * 256-character limits but has no Template relationship and no explicit optional markers.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// History version: SYSEventOld - Entity mapping configuration for SYSEventOld records
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSEventOldHistoryMapping() : HistoryMapping<SYSEventOldHistory>("SYSEventOld_History"), IAttainStorageMapping
    {
        protected override void OnConfigureHistory(EntityTypeBuilder<SYSEventOldHistory> builder)
        {
            // Listing a property without options still puts it in the model; its nullability comes
            // from the property type.
            builder.Property(e => e.CorrelId);

            builder.Property(e => e.TypeRef)
                .IsRequired();

            builder.Property(e => e.StatusRef)
                .IsRequired();

            builder.Property(e => e.ErrorCode)
                .IsRequired();

            // The 256 limit matches SYSEventOldMapping, so any value that fits the live column
            // also fits here.
            builder.Property(e => e.Sender)
                .HasMaxLength(256);

            builder.Property(e => e.Receipient)
                .HasMaxLength(256);

            builder.Property(e => e.AccountId);

            builder.Property(e => e.Data);

            builder.Property(e => e.TemplateId);

            builder.Property(e => e.SentMessage);
        }
    }
}
