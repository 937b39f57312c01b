/*
 * Configures the table linking licenses to features. The base gets a name and the Id selector,
 * FeatureId gets its column name, and a composite unique index stops a feature from being linked
 * to the same license twice.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class REFLicenseToFeatureMapping : VersionableMapping<REFLicenseToFeature>, IAttainStorageMapping
    {
        public REFLicenseToFeatureMapping() : base("REFLicenseToFeature", e => e.Id)
        { 
        }
        protected override void OnConfigureVersionable(EntityTypeBuilder<REFLicenseToFeature> builder)
        {
            Property(e => e.FeatureId).HasColumnName("FeatureId");
            // Because the pair must be unique, rows (LicenseId 5, FeatureId 7) and (6, 7) can
            // coexist, but a second (5, 7) is rejected.
            HasIndex(e => new { e.LicenseId, e.FeatureId })
                .IsUnique()
                .HasDatabaseName("IX_LicToFtrLink");
        }
    }
}
