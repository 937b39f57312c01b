/*
 * Maps the license-to-feature history entity and gives only FeatureId an explicit column name.
 * Other columns keep the names that the base mapping or EF Core conventions assign.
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
    public class REFLicenseToFeatureHistoryMapping : HistoryMapping<REFLicenseToFeatureHistory>, IAttainStorageMapping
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
