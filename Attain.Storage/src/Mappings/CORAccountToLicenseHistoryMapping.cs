/*
 * Maps history rows of account-to-license links onto CORAccountToLicense_History and names only
 * the LicenseId and AccountId columns through the inherited Property helper. No index or
 * uniqueness is declared, so the same pair can appear in many history rows.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class CORAccountToLicenseHistoryMapping : HistoryMapping<CORAccountToLicenseHistory>, IAttainStorageMapping
    {
        public CORAccountToLicenseHistoryMapping() : base("CORAccountToLicense_History") { }

        protected override void OnConfigureHistory(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<CORAccountToLicenseHistory> builder)
        {
            Property(e => e.LicenseId)
                .HasColumnName("LicenseId");

            Property(e => e.AccountId)
                .HasColumnName("AccountId");
        }
    }
}
