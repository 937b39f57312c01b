/*
 * Configures the license table and its link to license-to-feature rows. The base gets a name and
 * the Id selector. The override sets required columns, a 20-character InternalRef with a unique
 * index, and a one-to-many relationship keyed by LicenseId.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Mappings
{
    [Microsoft.Extensions.DependencyInjection.Export(typeof(IAttainStorageMapping))]
    public class REFLicenseMapping : VersionableMapping<REFLicense>, IAttainStorageMapping
    {
        public REFLicenseMapping() : base("REFLicense", e => e.Id)
        {
        }
        protected override void OnConfigureVersionable(EntityTypeBuilder<REFLicense> builder)
        {
            // InternalRef is capped at 20 characters, tighter than the 60 allowed for favorites.
            Property(e => e.InternalRef).HasColumnName("InternalRef")
                .IsRequired()
                .HasMaxLength(20);
            Property(e => e.Title).HasColumnName("Title").IsRequired();
            Property(e => e.Active).HasColumnName("Active").IsRequired();
            // EffectiveDate may be null, so a license can be stored without a date.
            Property(e => e.EffectiveDate).HasColumnName("EffectiveDate")
                .IsRequired(false);
            HasIndex(e => e.InternalRef)
                .IsUnique()
                .HasDatabaseName("IX_LicInternalId");

            // Each license owns many REFLicenseToFeature rows. IsRequired makes LicenseId
            // non-optional, so every link row has to name a license. REFLicenseToFeatureMapping
            // relies on this relationship for its LicenseId column, which it does not configure
            // itself.
            HasMany(e => e.LicenseToFeature).WithOne(x => x.License)
                .HasForeignKey(x => x.LicenseId)
                .IsRequired();
        }
    }
}
