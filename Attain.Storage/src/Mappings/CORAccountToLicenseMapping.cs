/*
 * Configures the live CORAccountToLicense link table, keyed on Id. It sets no column names of its
 * own and only adds a unique index over the license and account ids.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class CORAccountToLicenseMapping : VersionableMapping<CORAccountToLicense>, IAttainStorageMapping
    {
        public CORAccountToLicenseMapping() : base(
            "CORAccountToLicense",
            e => e.Id)
        { }

        protected override void OnConfigureVersionable(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<CORAccountToLicense> builder)
        {
            // IX_LicToAccLink rejects a repeated license and account pair, so each account holds a
            // given license at most once.
            builder.HasIndex(e => new { e.LicenseId, e.AccountId })
                .HasDatabaseName("IX_LicToAccLink")
                .IsUnique();
        }
    }
}
