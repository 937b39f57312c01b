using Melritia.Storage.Contract;
using Melritia.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;

namespace Melritia.Storage.Mappings
{
    [Export(typeof(IMelritiaStorageMapping))]
    public class REFLicenseToFeatureMapping : VersionableMapping<REFLicenseToFeature>
    {
        public REFLicenseToFeatureMapping() : base("REFLicenseToFeature", e => e.Id)
        { 
        }
        protected override void OnConfigureVersionable(EntityTypeBuilder<REFLicenseToFeature> builder)
        {
            Property(e => e.FeatureId).HasColumnName("FeatureId");
            HasIndex(e => new { e.LicenseId, e.FeatureId })
                .IsUnique()
                .HasDatabaseName("IX_LicToFtrLink");
        }
    }
}
