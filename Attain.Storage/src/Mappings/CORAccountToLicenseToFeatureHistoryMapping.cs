/*
 * Maps history rows of the three-way account, license and feature link onto
 * CORAccountToLicenseToFeature_History. LicenseId, FeatureId and AccountId get explicit column
 * names through the inherited Property helper. No index is declared, so one triple can repeat
 * across history rows.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class CORAccountToLicenseToFeatureHistoryMapping : HistoryMapping<CORAccountToLicenseToFeatureHistory>, IAttainStorageMapping
    {
        public CORAccountToLicenseToFeatureHistoryMapping() : base("CORAccountToLicenseToFeature_History") { }

        protected override void OnConfigureHistory(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<CORAccountToLicenseToFeatureHistory> builder)
        {
            Property(e => e.LicenseId)
                .HasColumnName("LicenseId");

            Property(e => e.FeatureId)
                .HasColumnName("FeatureId");

            Property(e => e.AccountId)
                .HasColumnName("AccountId");
        }
    }
}
