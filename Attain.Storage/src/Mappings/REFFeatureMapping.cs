/*
 * Configures the feature table. A name and the Id key selector go to the versionable base. The
 * override makes Title, InternalRef and Order required and adds a unique index on InternalRef.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class REFFeatureMapping : VersionableMapping<REFFeature>, IAttainStorageMapping
    {
        public REFFeatureMapping() : base("REFFeature", e => e.Id)
        { 
        }
        protected override void OnConfigureVersionable(EntityTypeBuilder<REFFeature> builder)
        {
            Property(e => e.Title).HasColumnName("Title").IsRequired();
            // Unlike the favorite and license mappings, InternalRef gets no HasMaxLength here, so
            // its column length follows the provider's default.
            Property(e => e.InternalRef).HasColumnName("InternalRef")
                .IsRequired();              
            Property(e => e.Order).HasColumnName("Order").IsRequired();
            // Two features with the same InternalRef cannot both be saved.
            HasIndex(e => e.InternalRef).IsUnique().HasDatabaseName("IX_FtrInternalId");
        }
    }
}
