/*
 * Configures the live CORAccountToDevice link table, keyed on Id. It names the DeviceId and
 * AccountId columns and adds a unique composite index over the pair.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class CORAccountToDeviceMapping : VersionableMapping<CORAccountToDevice>, IAttainStorageMapping
    {
        public CORAccountToDeviceMapping() : base(
            "CORAccountToDevice",
            e => e.Id)
        { }

        protected override void OnConfigureVersionable(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<CORAccountToDevice> builder)
        {
            builder.Property(e => e.DeviceId)
                .HasColumnName("DeviceId");

            builder.Property(e => e.AccountId)
                .HasColumnName("AccountId");

            // IX_AccToDeviceLink blocks a second row for the same device and account pair. One
            // device can still link to many accounts, and one account to many devices. DeviceId is
            // the leading column of the index.
            builder.HasIndex(e => new { e.DeviceId, e.AccountId })
                .HasDatabaseName("IX_AccToDeviceLink")
                .IsUnique();
        }
    }
}
