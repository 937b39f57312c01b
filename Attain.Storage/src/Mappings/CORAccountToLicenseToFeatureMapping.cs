/*
 * Configures the live CORAccountToLicenseToFeature table, keyed on Id. It names the FeatureId
 * column and adds one unique index over the three link ids.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class CORAccountToLicenseToFeatureMapping : VersionableMapping<CORAccountToLicenseToFeature>, IAttainStorageMapping
    {
        public CORAccountToLicenseToFeatureMapping() : base(
            "CORAccountToLicenseToFeature",
            e => e.Id)
        { }

        protected override void OnConfigureVersionable(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<CORAccountToLicenseToFeature> builder)
        {
            builder.Property(e => e.FeatureId)
                .HasColumnName("FeatureId");

            // IX_LicToFtrToAccLink lets a feature appear under several licenses or accounts, but
            // rejects a second row with the same license, feature and account triple.
            builder.HasIndex(e => new { e.LicenseId, e.FeatureId, e.AccountId })
                .HasDatabaseName("IX_LicToFtrToAccLink")
                .IsUnique();
        }
    }
}
