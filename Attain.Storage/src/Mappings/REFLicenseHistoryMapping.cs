/*
 * Names the license history entity's columns, InternalRef, Title, Active and EffectiveDate,
 * matching the license table. It omits the required flags, the 20-character cap and the unique
 * index that the license mapping adds.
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
    public class REFLicenseHistoryMapping : HistoryMapping<REFLicenseHistory>, IAttainStorageMapping
    {
        public REFLicenseHistoryMapping() : base("REFLicense_History")
        {
        }
        protected override void OnConfigureHistory(EntityTypeBuilder<REFLicenseHistory> builder)
        {
            Property(e => e.InternalRef).HasColumnName("InternalRef");
            Property(e => e.Title).HasColumnName("Title");
            Property(e => e.Active).HasColumnName("Active");
            Property(e => e.EffectiveDate).HasColumnName("EffectiveDate");
        }
    }
}
