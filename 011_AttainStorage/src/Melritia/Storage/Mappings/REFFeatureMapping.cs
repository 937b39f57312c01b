using Melritia.Storage.Contract;
using Melritia.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Melritia.Storage.Mappings
{
    [Export(typeof(IMelritiaStorageMapping))]
    public class REFFeatureMapping : VersionableMapping<REFFeature>
    {
        public REFFeatureMapping() : base("REFFeature", e => e.Id)
        { 
        }
        protected override void OnConfigureVersionable(EntityTypeBuilder<REFFeature> builder)
        {
            Property(e => e.Title).HasColumnName("Title").IsRequired();
            Property(e => e.InternalRef).HasColumnName("InternalRef")
                .IsRequired();              
            Property(e => e.Order).HasColumnName("Order").IsRequired();
            HasIndex(e => e.InternalRef).IsUnique().HasDatabaseName("IX_FtrInternalId");
        }
    }
}
