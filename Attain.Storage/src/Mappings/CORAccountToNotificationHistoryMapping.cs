/*
 * Maps history rows of account-to-notification links onto CORAccountToNotification_History. It
 * derives from LinkHistoryMapping instead of HistoryMapping, so its columns are configured in
 * OnConfigureLinkHistory. NotificationId and AccountId are named through the inherited Property
 * helper, with no constraints.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORAccountToNotificationHistoryMapping : LinkHistoryMapping<CORAccountToNotificationHistory>, IAttainStorageMapping
    {
        public CORAccountToNotificationHistoryMapping() : base("CORAccountToNotification_History") { }

        protected override void OnConfigureLinkHistory(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<CORAccountToNotificationHistory> builder)
        {
            Property(e => e.NotificationId)
                .HasColumnName("NotificationId");

            Property(e => e.AccountId)
                .HasColumnName("AccountId");
        }
    }
}
