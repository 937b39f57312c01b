/*
 * Configures the live CORAccountToNotification link table, marking NotificationId and AccountId as
 * NOT NULL and allowing only one row per notification and account pair.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORAccountToNotificationMapping : VersionableMapping<CORAccountToNotification>, IAttainStorageMapping
    {
        /// <summary>
        /// Unlike the other link mappings, this constructor passes no table name or key selector,
        /// so both come from the parameterless VersionableMapping constructor.
        /// </summary>
        public CORAccountToNotificationMapping() { }

        protected override void OnConfigureVersionable(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<CORAccountToNotification> builder)
        {
            builder.Property(e => e.NotificationId)
                .HasColumnName("NotificationId")
                .IsRequired();

            builder.Property(e => e.AccountId)
                .HasColumnName("AccountId")
                .IsRequired();

            // HasFilter(null) gives the unique index no filter condition, and IsDescending(false,
            // false) sorts both columns ascending. Saving a duplicate notification and account
            // pair fails.
            builder.HasIndex(e => new { e.NotificationId, e.AccountId })
                .HasDatabaseName("IX_AccToNotificationLink")
                .IsUnique()
                .HasFilter(null)
                .IsDescending(false, false);
        }
    }
}
