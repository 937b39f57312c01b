/*
 * Maps history rows of account-to-device links onto CORAccountToDevice_History and names the
 * DeviceId and AccountId columns through the inherited Property helper. No index is declared, so
 * unlike the live link table, this table can store the same device and account pair more than
 * once.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class CORAccountToDeviceHistoryMapping : HistoryMapping<CORAccountToDeviceHistory>, IAttainStorageMapping
    {
        public CORAccountToDeviceHistoryMapping() : base("CORAccountToDevice_History") { }

        protected override void OnConfigureHistory(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<CORAccountToDeviceHistory> builder)
        {
            Property(e => e.DeviceId)
                .HasColumnName("DeviceId");

            Property(e => e.AccountId)
                .HasColumnName("AccountId");
        }
    }
}
