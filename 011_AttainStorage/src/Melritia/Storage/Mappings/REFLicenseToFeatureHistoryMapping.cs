using Melritia.Storage.Contract;
using Melritia.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;

namespace Melritia.Storage.Mappings
{
    [Export(typeof(IMelritiaStorageMapping))]
    public class REFLicenseToFeatureHistoryMapping : HistoryMapping<REFLicenseToFeatureHistory>
    {
        public REFLicenseToFeatureHistoryMapping() : base("REFLicenseToFeature_History")
        {
        }
        protected override void OnConfigureHistory(EntityTypeBuilder<REFLicenseToFeatureHistory> builder)
        {
            Property(e => e.FeatureId).HasColumnName("FeatureId");
        }
    }
}
